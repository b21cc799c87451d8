using System.Diagnostics;
using System.Threading;
using DalnoVia.Component;
using DalnoVia.Library;
using Xunit;

namespace DalnoVia.Tests
{
    /// <summary>
    /// The program as a user runs it, for what needs DalnoVia.exe as the running exe or real input:
    /// its icon in a tray (trayer), the menu opened with a right click and worked with the keys and
    /// the mouse wheel (xdotool).
    /// </summary>
    public class RealRunTests : AppTest
    {
        private static readonly int width = int.Parse(Harness.Xdotool("getdisplaygeometry").Split(' ')[0]);

        private static void Menu(string keys)
        {
            Thread.Sleep(2000);
            Harness.Xdotool("mousemove " + (width - 12) + " 12 click 3");
            Thread.Sleep(1500);
            Harness.Xdotool("key " + keys);
        }

        /// <summary>
        /// Clicks the button of the message box that the program shows, once it is there.
        /// </summary>
        private static void Press(string button)
        {
            string window = "";
            Assert.True(Harness.WaitFor(() => (window = Harness.Xdotool("search --onlyvisible --name ^" + button + "$").Trim()) != "", 30), button);
            Harness.Xdotool("mousemove --window " + window.Split('\n')[0] + " 5 5 click 1");
            Assert.True(Harness.WaitFor(() => Harness.Xdotool("search --onlyvisible --name ^" + button + "$").Trim() == "", 30), button);
        }

        [Fact]
        public void TrayMenuInstallsTheTunServiceUninstallsItWheelsToANodeAndExits()
        {
            Harness.Bind("free-token");
            Process tray = Process.Start("trayer", "--edge top --align right --widthtype request --height 24");
            Process app = Process.Start(new ProcessStartInfo("mono", "DalnoVia.exe") { WorkingDirectory = Tools.GetExePath(), UseShellExecute = false });
            try
            {
                Assert.True(Harness.WaitFor(() => Harness.Config("log.txt").Contains("Main exe start up"), 30), "start");
                Thread.Sleep(3000);

                Menu("Down Down Down Return");
                Press("Yes");
                Assert.True(Harness.WaitFor(() => Harness.Config("ww_mihomo.log").Contains("tun on, proxy 127.0.0.1:20001"), 30), "规则模式");
                Assert.True(TunServiceTests.IsRunning(), "service");

                Menu("Up Up Up Up Up Return");
                Press("Yes");
                Press("OK");
                Assert.False(TunServiceManager.IsInstalled(), "卸载 TUN 服务");

                // The VPN is off now: choosing a node starts nothing.
                Menu("Down Down Down Down Down Down Down Right");
                Harness.Xdotool("click 5");
                Harness.Xdotool("click 5");
                Harness.Xdotool("key Return");
                Assert.True(Harness.WaitFor(() => ConfigManager.GetConfig().currentNodeConfig.index == 1), "节点 (mouse wheel)");

                Menu("Up Return");
                Press("Yes");
                // Mono may take some 40 s to end: its finalizer waits on a tray icon's window.
                Assert.True(app.WaitForExit(60000), "退出");
            }
            finally
            {
                if (!app.HasExited) app.Kill();
                tray.Kill();
                if (TunServiceManager.IsInstalled()) Harness.Run("--uninstall-tun-service");
            }
        }
    }
}
