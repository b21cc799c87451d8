/*
 * Opens the UserSettings dialog beside a bound MainForm already running in manual mode, edits its
 * controls through their non-public fields, and clicks Save. The tests check that a changed port,
 * sharing or autostart restarts the core and is stored, that unchanged settings leave the running
 * core alone, and that an out-of-range port is refused and corrected in place.
 */
using System.Diagnostics;
using System.Windows.Forms;
using DalnoVia.Business;
using DalnoVia.Library;
using Xunit;

namespace DalnoVia.Tests
{
    public class SettingsTests : AppTest
    {
        private UserSettings dialog;

        private MainForm StartManual(int storedPort = 0)
        {
            LocalConfig config = Harness.Bind("free-token");
            // The stored socks port the dialog starts from; 0 by default, 1080 to match the port
            // the core is already using.
            config.socks5_local_port = storedPort;
            ConfigManager.UpdateConfig(config);
            MainForm form = Start();
            Harness.Field<ToolStripMenuItem>(form, "ProxyModeManualItem").PerformClick();
            dialog = new UserSettings(form);
            dialog.Show();
            return form;
        }

        private T Control<T>(string name)
        {
            return Harness.Field<T>(dialog, name);
        }

        private int CoreStarts()
        {
            // One log line per core start, so an unchanged count means no restart.
            return Harness.Config("ww_mihomo.log").Split('\n').Length;
        }

        [Fact]
        public void SavingNewPortSharingAndAutostartRestartsTheRunningVpn()
        {
            StartManual();
            Control<TextBox>("Socks5Port").Text = "65532";
            Control<CheckBox>("LocalShare").Checked = true;
            Control<CheckBox>("IsStartup").Checked = true;
            // Typing the socks port updates the HTTP box to the next port.
            Assert.Equal("65533", Control<TextBox>("HttpPort").Text);
            try
            {
                Control<Button>("Save").PerformClick();

                Assert.True(Harness.WaitFor(() => Harness.Config("ww_mihomo.log").Contains("listen '0.0.0.0' mixed-port 65532 port 65533")));
                Assert.True(Tools.IsAutoRun());
                LocalConfig stored = ConfigManager.GetConfig();
                Assert.Equal(65532, stored.socks5_local_port);
                Assert.True(stored.is_local_share);
                Assert.True(stored.is_autostart);
            }
            finally
            {
                // Autorun is switched off again even when an assert fails, so it does not outlast
                // the test.
                Tools.SetAutoRun(false);
            }
        }

        [Fact]
        public void SavingUnchangedSettingsLeavesTheVpnRunning()
        {
            StartManual(1080);
            Process core = Harness.Field<Process>(typeof(VpnService), "core");
            int starts = CoreStarts();

            Control<Button>("Save").PerformClick();
            Harness.Pump(1000);

            Assert.Equal(starts, CoreStarts());
            Assert.False(core.HasExited);
            Assert.True(ConfigManager.GetConfig().vpnIsOpen);
        }

        [Fact]
        public void PortOutOfRangeIsRefusedAndResetTo1000()
        {
            StartManual();

            Control<TextBox>("Socks5Port").Text = "999";
            Control<Button>("Save").PerformClick();

            Assert.True(Harness.Seen("Socks5端口应在1000~65532之间"));
            // 999 is below 1000, so both boxes are reset (1000 and 1001), the dialog stays open
            // and the stored port is still 0.
            Assert.Equal("1000", Control<TextBox>("Socks5Port").Text);
            Assert.Equal("1001", Control<TextBox>("HttpPort").Text);
            Assert.True(dialog.Visible);
            Assert.Equal(0, ConfigManager.GetConfig().socks5_local_port);
        }
    }
}
