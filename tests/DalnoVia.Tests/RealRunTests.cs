using System.Diagnostics;
using System.Threading;
using DalnoVia.Component;
using DalnoVia.Library;
using Xunit;

namespace DalnoVia.Tests
{
    /// <summary>
    /// The program as a user runs it, for what needs DalnoVia.exe as the running exe: its icon in a
    /// tray (trayer), the menu opened with a right click and worked with the keys (xdotool).
    /// </summary>
    public class RealRunTests : AppTest
    {
        private static string Xdotool(string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static readonly string[] screen = Xdotool("getdisplaygeometry").Trim().Split(' ');

        private static void Menu(string keys)
        {
            Thread.Sleep(1000);
            Xdotool("mousemove " + (int.Parse(screen[0]) - 12) + " 12 click 3");
            Thread.Sleep(1500);
            Xdotool("key " + keys);
        }

        /// <summary>
        /// Clicks the button of the message box that the program shows, once it is there.
        /// </summary>
        private static void Press(string button)
        {
            string window = "";
            Assert.True(Harness.WaitFor(() => (window = Xdotool("search --onlyvisible --name ^" + button + "$").Trim()) != "", 30), button);
            Xdotool("mousemove --window " + window.Split('\n')[0] + " 5 5 click 1");
            Assert.True(Harness.WaitFor(() => Xdotool("search --onlyvisible --name ^" + button + "$").Trim() == "", 30), button);
        }

        [Fact]
        public void TrayMenuInstallsTheTunServiceUninstallsItAndExits()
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
                Assert.True(Harness.WaitFor(() => Harness.Config("ww_mihomo.log").Contains("tun on"), 30), "规则模式");
                Assert.True(TunServiceTests.IsRunning(), "service");

                Menu("Up Up Up Up Up Return");
                Press("Yes");
                Press("OK");
                Assert.False(TunServiceManager.IsInstalled(), "卸载 TUN 服务");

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
