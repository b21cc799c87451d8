using System.Text;

namespace DalnoVia.Library
{
    /// <summary>
    /// Writes mihomo's YAML for the current node.
    /// </summary>
    public static class Socks5
    {
        private const string ProxyName = "PROXY";

        /// <summary>
        /// With customRules (the rule template, its rules filled in) only the node's server, port
        /// and password are put in; otherwise a config of its own: local listeners, the node, a
        /// tun section when tun, and rules sending everything (or all but China with skipCn) to
        /// the node.
        /// </summary>
        public static string BuildMihomoConfig(LocalConfig config, bool tun, string customRules, bool skipCn)
        {
            NodeConfig node = config.currentNodeConfig;
            if (customRules != null)
            {
                return customRules.Replace("{{SERVER}}", node.socks5RemoteAddr)
                    .Replace("{{PORT}}", node.socks5RemotePort.ToString())
                    .Replace("{{PASSWORD}}", Quote(node.socks5Password));
            }

            string sni = null;
            if (config.nodeData.rows != null && node.index >= 0 && node.index < config.nodeData.rows.Count)
            {
                sni = config.nodeData.rows[node.index].ssl_sni;
            }

            StringBuilder yaml = new StringBuilder();
            yaml.Append("mixed-port: ").Append(Global.socks5LocalPort).Append('\n');
            yaml.Append("port: ").Append(Global.socks5LocalPort + 1).Append('\n');
            yaml.Append("bind-address: ").Append(Quote(Global.socks5LocalAddr)).Append('\n');
            yaml.Append("allow-lan: ").Append(config.is_local_share ? "true" : "false").Append('\n');
            yaml.Append("mode: rule\nlog-level: info\n");
            yaml.Append("proxies:\n");
            yaml.Append("  - name: ").Append(ProxyName).Append('\n');
            yaml.Append("    type: trojan\n");
            yaml.Append("    server: ").Append(node.socks5RemoteAddr).Append('\n');
            yaml.Append("    port: ").Append(node.socks5RemotePort).Append('\n');
            yaml.Append("    password: ").Append(Quote(node.socks5Password)).Append('\n');
            if (!string.IsNullOrEmpty(sni))
            {
                yaml.Append("    sni: ").Append(sni).Append('\n');
            }
            yaml.Append("    udp: true\n");
            if (tun)
            {
                yaml.Append("tun:\n  enable: true\n  stack: mixed\n  auto-route: true\n  auto-detect-interface: true\n  dns-hijack:\n    - any:53\n");
            }
            yaml.Append("rules:\n");
            if (skipCn)
            {
                yaml.Append("  - GEOIP,CN,DIRECT\n");
            }
            yaml.Append("  - MATCH,").Append(ProxyName).Append('\n');
            return yaml.ToString();
        }

        private static string Quote(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
    }
}
