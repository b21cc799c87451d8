/*
 * Declares the Windows Script Host shortcut COM interface, used to fill in a shortcut's target
 * path, working directory, description, icon location and window style and then persist it.
 * Managed code calls these members, but the runtime supplies their implementation and forwards
 * each call to the underlying COM object. Each member carries the DispId it has in the COM
 * interface, and string values cross the boundary as BSTRs. A caller sets properties first and
 * calls Save last.
 */
namespace IWshRuntimeLibrary {
    
    #region IWshRuntimeLibrary
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    
    
    /// <summary>
    /// ComImport with this Guid binds the interface to the existing COM interface. TypeIdentifier
    /// lets the runtime treat it as equivalent to the same interface embedded in other assemblies.
    /// </summary>
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [ComImport()]
    [TypeIdentifier()]
    [DefaultMember("FullName")]
    [CompilerGenerated()]
    public interface IWshShortcut {
        
        /// <summary>
        /// Read-only. DispId 0 marks it as the default member, matching the DefaultMember
        /// attribute.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string FullName { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [SecurityCritical()] [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        
        [DispId(1001)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Description { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [SecurityCritical()] [DispId(1001)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: MarshalAs(UnmanagedType.BStr)] [param: In()] [SecurityCritical()] [DispId(1001)] set; }
        
        [DispId(1003)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string IconLocation { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [SecurityCritical()] [DispId(1003)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: MarshalAs(UnmanagedType.BStr)] [param: In()] [SecurityCritical()] [DispId(1003)] set; }
        
        [DispId(1005)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string TargetPath { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [SecurityCritical()] [DispId(1005)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: MarshalAs(UnmanagedType.BStr)] [param: In()] [SecurityCritical()] [DispId(1005)] set; }
        
        /// <summary>
        /// A plain int, passed without the BSTR marshaling the string properties use.
        /// </summary>
        [DispId(1006)]
        int WindowStyle { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [SecurityCritical()] [DispId(1006)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In()] [SecurityCritical()] [DispId(1006)] set; }
        
        [DispId(1007)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string WorkingDirectory { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [SecurityCritical()] [DispId(1007)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: MarshalAs(UnmanagedType.BStr)] [param: In()] [SecurityCritical()] [DispId(1007)] set; }
        
        /// <summary>
        /// Property setters change only the COM object; Save is what writes the shortcut file.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SecurityCritical()]
        [DispId(2001)]
        void Save();
    }
    #endregion
}
