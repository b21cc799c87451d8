/*
 * Tests TUN modes with the service installed once for the whole class by running DalnoVia.exe with
 * its install switch, and removed after the last test. Each test binds an account, picks a mode
 * from the tray menu and checks the generated mihomo-tun.yaml, the core log and, through /proc,
 * whether the service process has a child.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalnoVia.Component;
using DalnoVia.Library;
using Xunit;

namespace DalnoVia.Tests
{
    /// <summary>
    /// The TUN service installed through DalnoVia.exe's own switch, as a first 规则模式 does.
    /// </summary>
    public sealed class InstalledTunService : IDisposable
    {
        public InstalledTunService()
        {
            // Reset runs first so PATH and the Python server are ready before DalnoVia.exe is
            // launched.
            Harness.Reset();
            // Install must exit with 0; it is given the core exe, the runtime config path and the
            // state path.
            Assert.Equal(0, Harness.Run("--install-tun-service \"" + Tools.GetBinsPath("ww_mihomo.exe") + "\" \""
                + TunServiceManager.RuntimeConfigPath + "\" \"" + TunServiceManager.StatePath + "\""));
        }

        public void Dispose()
        {
            // Runs once, after the last test of the class.
            Harness.Run("--uninstall-tun-service");
        }
    }

    public class TunModeTests : AppTest, IClassFixture<InstalledTunService>
    {
        /// <summary>
        /// Whether the service process has a child: the core it started.
        /// </summary>
        private static bool CoreRunning()
        {
            // Reads the service's pid from the file kept under the temp folder for this service
            // name.
            string pid = File.ReadAllText(Path.Combine(Path.GetTempPath(), "sc-stand-in", TunServiceManager.ServiceName, "pid")).Trim();
            // Each thread's /proc children file lists its child pids; any non-empty one means the
            // service has started a process.
            return Directory.GetDirectories("/proc/" + pid + "/task")
                .Any(task => File.ReadAllText(Path.Combine(task, "children")).Trim().Length > 0);
        }

        [Fact]
        public void RuleModeRunsTheCoreThroughTheServiceWithTheRulesFile()
        {
            // Each line of rules.yaml becomes one list item under rules: in the generated config.
            File.WriteAllText(TunServiceManager.RulesPath, "DOMAIN-SUFFIX,example.org,DIRECT\nMATCH,PROXY\n");
            try
            {
                Harness.Bind("free-token");
                MainForm form = Start();

                Item(form, "ProxyModeRuleItem").PerformClick();

                Assert.True(Harness.WaitFor(() => Harness.Config("ww_mihomo.log").Contains("tun on, proxy 127.0.0.1:20001")));
                Assert.Contains("rules:\n  - DOMAIN-SUFFIX,example.org,DIRECT\n  - MATCH,PROXY", Harness.Config("mihomo-tun.yaml"));
                Assert.True(ConfigManager.GetConfig().vpnIsOpen);

                // A node chosen while rules.yaml holds a list item: the restart's error is shown, no success.
                File.WriteAllText(TunServiceManager.RulesPath, "- MATCH,PROXY\n");
                Item(form, "NodeListDefault").DropDownItems.Cast<ToolStripItem>().First(i => i.Text.Contains("新加坡 02")).PerformClick();
                Assert.True(Harness.WaitFor(() => Harness.Seen("rules.yaml 每行只能包含规则内容")));
                Assert.False(Harness.Seen("节点成功切换至"));

                Item(form, "ProxyModeDirectItem").PerformClick();
                // Switching to direct must leave the service without a child process.
                Assert.True(Harness.WaitFor(() => !CoreRunning()));
            }
            finally
            {
                File.Delete(TunServiceManager.RulesPath);
            }
        }

        [Fact]
        public void SkipCnModeRoutesChinaDirectAndCopiesTheGeoIpDatabase()
        {
            Harness.Bind("free-token");
            MainForm form = Start();

            Item(form, "ProxyModeSkipCnItem").PerformClick();

            Assert.True(Harness.WaitFor(() => Harness.Config("ww_mihomo.log").Contains("tun on")));
            // China addresses go direct before everything else goes to the node.
            Assert.EndsWith("rules:\n  - GEOIP,CN,DIRECT\n  - MATCH,PROXY\n", Harness.Config("mihomo-tun.yaml"));
            // The GeoIP database is copied into the config folder with the same content.
            Assert.Equal(File.ReadAllText(Tools.GetBinsPath("geoip.metadb")), Harness.Config("geoip.metadb"));
        }

        [Fact]
        public void GlobalModeSendsEverythingToTheNodeAndReplacesAStoredGlobal()
        {
            LocalConfig config = Harness.Bind("free-token");
            // A stored GLOBAL is replaced with TUN at startup, while the global item is still
            // shown checked.
            config.proxy_type = ProxyType.GLOBAL;
            ConfigManager.UpdateConfig(config);
            MainForm form = Start();
            Assert.Equal(ProxyType.TUN, ConfigManager.GetConfig().proxy_type);
            Assert.True(Item(form, "ProxyModeGlobalItem").Checked);

            Item(form, "ProxyModeGlobalItem").PerformClick();

            Assert.True(Harness.WaitFor(() => Harness.Config("ww_mihomo.log").Contains("tun on")));
            Assert.EndsWith("rules:\n  - MATCH,PROXY\n", Harness.Config("mihomo-tun.yaml"));
            Assert.True(CoreRunning());
        }
    }
}
