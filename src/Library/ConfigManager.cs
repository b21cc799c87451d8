using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using DalnoVia.App.Model;

namespace DalnoVia.Library
{
    /// <summary>
    /// Loads and saves the LocalConfig JSON in the config folder beside the exe.
    /// </summary>
    public static class ConfigManager
    {
        public const string Protocol = "dalnovia";
        public static readonly string filePath = Path.Combine(Tools.GetExePath(), "config");
        public static readonly string fullPath = Path.Combine(filePath, "config.json");
        private static readonly object fileLock = new object();

        public static LocalConfig GetConfig()
        {
            lock (fileLock)
            {
                try
                {
                    if (File.Exists(fullPath))
                    {
                        return JsonConvert.DeserializeObject<LocalConfig>(File.ReadAllText(fullPath, Encoding.UTF8)) ?? new LocalConfig();
                    }
                }
                catch (Exception ex)
                {
                    Tools.SaveLog("读取配置失败", ex);
                }
                return new LocalConfig();
            }
        }

        public static void UpdateConfig(LocalConfig config)
        {
            lock (fileLock)
            {
                Directory.CreateDirectory(filePath);
                File.WriteAllText(fullPath, JsonConvert.SerializeObject(config, Formatting.Indented), new UTF8Encoding(false));
            }
        }

        /// <summary>
        /// Makes row i of the node list the current node and saves the config.
        /// </summary>
        public static void UpdateCurrentNode(LocalConfig config, int i)
        {
            Node row = config.nodeData.rows[i];
            config.currentNodeConfig = new NodeConfig()
            {
                index = i,
                name = row.name,
                socks5RemoteAddr = row.server_ip,
                socks5RemotePort = row.server_port,
                socks5Password = row.password
            };
            UpdateConfig(config);
        }

        /// <summary>
        /// The label of row i's load state, or the raw state where the init data has no label.
        /// </summary>
        public static string GetLoadStatusByNodeRowIndex(int i, LocalConfig config)
        {
            string state = config.nodeData.rows[i].load_state ?? "";
            string label;
            if (config.init.data_enum.node_load_state != null && config.init.data_enum.node_load_state.TryGetValue(state, out label))
            {
                return label;
            }
            return state;
        }

        /// <summary>
        /// Refreshes the stored config with the init data; args[0], when given, is the login
        /// callback "dalnovia://login?token=T", whose token is stored and checked.
        /// </summary>
        public static LocalConfig InitConfig(string[] args)
        {
            LocalConfig config = GetConfig();
            InitApi.GetApiData(config);
            if (args != null && args.Length > 0)
            {
                string token = GetQueryValue(args[0], "token");
                if (token != null)
                {
                    UserData user = config.user;
                    user.token = token;
                    config.user = user;
                    config.tokenIsValid = true;
                    UserApi.GetApiData(config);
                }
            }
            UpdateConfig(config);
            return config;
        }

        private static string GetQueryValue(string url, string name)
        {
            int start = url.IndexOf('?');
            if (start < 0) return null;
            foreach (string pair in url.Substring(start + 1).Split('&'))
            {
                string[] parts = pair.Split(new char[] { '=' }, 2);
                if (parts.Length == 2 && parts[0] == name) return Uri.UnescapeDataString(parts[1]);
            }
            return null;
        }

        /// <summary>
        /// Registers dalnovia:// so the browser starts this exe with the callback URL.
        /// </summary>
        public static void RegistryProtocol()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + Protocol))
                {
                    key.SetValue("", "URL:" + Application.ProductName + " Protocol");
                    key.SetValue("URL Protocol", "");
                    using (RegistryKey command = key.CreateSubKey(@"shell\open\command"))
                    {
                        command.SetValue("", "\"" + Application.ExecutablePath + "\" \"%1\"");
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.SaveLog("注册协议失败", ex);
            }
        }
    }
}
