using System;
using System.Diagnostics;
using System.IO;
using DalnoVia.Business;
using DalnoVia.Component;
using DalnoVia.Library;
using Xunit;

namespace DalnoVia.Tests
{
    public class VpnTests : AppTest
    {
        [Fact]
        public void OwnConfigFollowsTheModeTheSettingsAndTheNode()
        {
            LocalConfig config = Harness.Bind("free-token");
            config.is_local_share = true;
            Global.socks5LocalPort = 2080;
            Global.socks5LocalAddr = "0.0.0.0";

            string manual = Socks5.BuildMihomoConfig(config, false, null, false);
            Assert.Contains("mixed-port: 2080\nport: 2081\nbind-address: '0.0.0.0'\nallow-lan: true\n", manual);
            Assert.Contains("    type: trojan\n    server: 127.0.0.1\n    port: 20001\n    password: 'tokyo-pass'\n    sni: tokyo.dalnovia.example\n", manual);
            Assert.DoesNotContain("tun:", manual);
            Assert.EndsWith("rules:\n  - MATCH,PROXY\n", manual);

            // With the second and fourth arguments true, the output gains a tun section, and a
            // GEOIP,CN,DIRECT rule comes before MATCH,PROXY.
            string skipCn = Socks5.BuildMihomoConfig(config, true, null, true);
            Assert.Contains("tun:\n  enable: true\n", skipCn);
            Assert.EndsWith("rules:\n  - GEOIP,CN,DIRECT\n  - MATCH,PROXY\n", skipCn);

            Assert.Equal("server: 127.0.0.1 port: 20001 password: 'tokyo-pass' rules",
                Socks5.BuildMihomoConfig(config, true, "server: {{SERVER}} port: {{PORT}} password: {{PASSWORD}} rules", false));
        }

        [Fact]
        public void RuleModeTakesTheLinesOfRulesYamlAndRefusesListItems()
        {
            Harness.Bind("free-token");
            Global.proxyType = ProxyType.RULE;
            // The comment and the blank line are dropped, and each remaining line becomes a "  - "
            // list item.
            File.WriteAllText(TunServiceManager.RulesPath, "# mine\nDOMAIN,example.org,DIRECT\n\nMATCH,PROXY\n");
            try
            {
                TunServiceManager.StartTun();

                string tun = File.ReadAllText(TunServiceManager.RuntimeConfigPath);
                // CRLF is folded to LF so the check holds whichever line ending the file was
                // written with.
                Assert.Contains("rules:\n  - DOMAIN,example.org,DIRECT\n  - MATCH,PROXY\n", tun.Replace("\r\n", "\n"));
                Assert.Contains("    server: 127.0.0.1\n    port: 20001\n    password: 'tokyo-pass'\n", tun);
                Assert.StartsWith("enabled ", File.ReadAllText(TunServiceManager.StatePath));
                Assert.True(File.Exists(TunServiceManager.GeoIpPath));

                // A line that is already a YAML list item is refused with InvalidDataException
                // rather than being nested.
                File.WriteAllText(TunServiceManager.RulesPath, "- MATCH,PROXY\n");
                Assert.Throws<InvalidDataException>(() => TunServiceManager.StartTun());
            }
            finally
            {
                // The rules file is removed even on failure, so later tests do not read it.
                File.Delete(TunServiceManager.RulesPath);
            }
        }

        [Fact]
        public void ManualModeRunsTheCoreUntilStopped()
        {
            Harness.Bind("free-token");
            Global.proxyType = ProxyType.MANUAL;

            VpnService.Restart();

            Process core = Harness.Field<Process>(typeof(VpnService), "core");
            Assert.False(core.HasExited);
            // The core's log shows the ports 1080 and 1081, tun off, and the node as its proxy.
            Assert.Contains("mixed-port 1080 port 1081, tun off, proxy 127.0.0.1:20001", Harness.Config("ww_mihomo.log"));
            VpnService.StopAll();
            Assert.True(core.HasExited);
            // StopAll also marks the state file "disabled".
            Assert.StartsWith("disabled ", File.ReadAllText(TunServiceManager.StatePath));
        }

        [Fact]
        public void ManualModeWithoutANodeFailsToStart()
        {
            // No node is bound here, so Restart throws and no core process is kept.
            Global.proxyType = ProxyType.MANUAL;

            Assert.Throws<InvalidOperationException>(() => VpnService.Restart());
            Assert.Null(Harness.Field<Process>(typeof(VpnService), "core"));
        }
    }
}
