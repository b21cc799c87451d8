namespace DalnoVia.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("DalnoVia.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Icon open
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("open"); }
        }

        internal static global::System.Drawing.Icon close
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("close"); }
        }

        /// <summary>
        /// The default rules.yaml: one mihomo rule a line.
        /// </summary>
        internal static string mihomo_rules
        {
            get { return ResourceManager.GetString("mihomo_rules"); }
        }
    }
}
