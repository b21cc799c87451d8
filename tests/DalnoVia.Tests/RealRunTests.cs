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
            Xdotool("mousemove " + (int.Parse(screen[0]) - 12) + " 12 click 3");
            Thread.Sleep(1500);
            Xdotool("key " + keys);
        }

        /// <summary>
        /// Message boxes open in the middle of the screen with their default button focused.
        /// </summary>
        private static void AnswerBox()
        {
            Thread.Sleep(1500);
            Xdotool("mousemove " + int.Parse(screen[0]) / 2 + " " + int.Parse(screen[1]) / 2);
            Thread.Sleep(300);
            Xdotool("key Return");
        }

        [Fact]
        public void TrayMenuInstallsTheTunServiceUninstallsItAndExits()
        {
            Harness.Bind("free-token");
            Process tray = Process.Start("trayer", "--edge top --align right --widthtype request --height 24");
            Process app = Process.Start(new ProcessStartInfo("mono", "DalnoVia.exe") { WorkingDirectory = Tools.GetExePath(), UseShellExecute = false });
            try
            {
                Assert.True(Harness.WaitFor(() => Harness.Config("log.txt").Contains("Main exe start up"), 30));
                Thread.Sleep(3000);

                Menu("Down Down Down Return");
                AnswerBox();
                Assert.True(Harness.WaitFor(() => Harness.Config("ww_mihomo.log").Contains("tun on"), 30));
                Assert.True(TunServiceTests.IsRunning());

                Menu("Up Up Up Up Up Return");
                AnswerBox();
                Assert.True(Harness.WaitFor(() => !TunServiceManager.IsInstalled(), 30));
                AnswerBox();

                Menu("Up Return");
                AnswerBox();
                Assert.True(app.WaitForExit(10000));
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
