/*
 * Starts the program through its entry point or a new MainForm under different configs and
 * arguments: first start, a newer version on the server, an API that does not answer, a login
 * callback, and a second instance. Program.Main is non-public and reached by reflection; it
 * returns only once Application.ExitThread runs on the UI thread, which the first test arranges
 * from a watcher thread.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DalnoVia.Library;
using Microsoft.Win32;
using Xunit;

namespace DalnoVia.Tests
{
    public class StartTests : AppTest
    {
        private static void Main(params string[] args)
        {
            // Program.Main is non-public, so it is found and invoked through reflection.
            typeof(MainForm).Assembly.GetType("DalnoVia.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        [Fact]
        public void FirstStartWritesRulesRegistersProtocolAsksForShortcutAndFetchesInit()
        {
            File.Delete(Tools.GetPath("rules.yaml"));
            string shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "DalnoVia.lnk");
            File.Delete(shortcut);
            // Cleared so the watcher below waits for the instance this Main creates.
            MainForm.instance = null;
            // Application.Run in Main returns once the tray has started and fetched the init data.
            new Thread(() =>
            {
                // Ends the message loop only once the form has a handle, the minimized start
                // balloon was shown and config.json holds the server's root.
                while (MainForm.instance == null || !MainForm.instance.IsHandleCreated || !Harness.Seen("已最小化启动")
                    || !Harness.Config("config.json").Contains(Harness.Root)) Thread.Sleep(50);
                MainForm.instance.BeginInvoke(new MethodInvoker(Application.ExitThread));
            }) { IsBackground = true }.Start();

            Main();

            // The form and mutex are released so later tests can create them again.
            MainForm.instance.Dispose();
            Global.mutexObj.Dispose();
            Assert.Contains("MATCH,PROXY", File.ReadAllText(Tools.GetPath("rules.yaml")));
            // The protocol handler's command quotes both the exe path and "%1".
            Assert.Equal("\"" + Application.ExecutablePath + "\" \"%1\"",
                Registry.CurrentUser.OpenSubKey(@"Software\Classes\dalnovia\shell\open\command").GetValue(""));
            Assert.True(Harness.Seen("是否创建桌面快捷方式？"));
            Assert.Contains("TargetPath=" + Application.ExecutablePath, File.ReadAllText(shortcut));
            Assert.Contains("程序运行目录", Harness.Config("log.txt"));
        }

        [Fact]
        public void NewerWindowsVersionOnTheServerAsksToUpdate()
        {
            // A one-reply server whose init data reports a newer Windows client version and a
            // download page.
            string root = Harness.Serve("{\"code\":0,\"data\":{\"config_version\":\"9\",\"pc_client\":{\"windows_version\":\"9.0\"},"
                + "\"app_h5_pages\":{\"go_download\":\"http://127.0.0.1/download-9\"}}}");
            ConfigManager.UpdateConfig(new LocalConfig { api_root_url2 = root });

            Start();

            Assert.True(Harness.WaitFor(() => Harness.Opened().Contains("download-9")));
            Assert.True(Harness.Seen("有新版本可用，是否更新？"));
        }

        [Fact]
        public void UnreachableApiShowsTimeoutBalloon()
        {
            // A free port with nothing listening, so the init request fails and the timeout
            // balloon appears.
            ConfigManager.UpdateConfig(new LocalConfig { api_root_url2 = "http://127.0.0.1:" + Harness.FreePort() });

            Start();

            Assert.True(Harness.WaitFor(() => Harness.Seen("接口服务器超时")));
        }

        [Fact]
        public void LoginCallbackStoresTokenAndTrayShowsAccount()
        {
            MainForm form = Start("dalnovia://login?token=free-token");

            Assert.True(Harness.WaitFor(() => Item(form, "TimeLeft").Text == "剩余时长: 1天2小时"));
            Assert.Equal("free@dalnovia.example", Item(form, "TimeLeft").DropDownItems[0].Text);
            Assert.Equal("剩余流量: 9.00G", Item(form, "VolumeLeft").Text);
            Assert.Equal("free-token", ConfigManager.GetConfig().user.token);
        }

        [Fact]
        public void SecondInstanceWarnsOrChecksTheCallbackToken()
        {
            // Takes the single-instance mutex first, so both Main calls below run as a second
            // instance.
            Program.IsDuplicateInstance();
            Mutex first = Global.mutexObj;

            Main();
            Global.mutexObj.Dispose();
            // With a callback argument the second instance checks the token with the server; an
            // unknown one is rejected, the login page opens and tokenIsValid is stored as false.
            Main("dalnovia://login?token=unknown-token");
            Global.mutexObj.Dispose();
            first.Dispose();
            Assert.True(Harness.Seen("西部世界VPN 已经运行"));
            Assert.True(Harness.Seen("客户端账号已失效，请重新绑定"));
            Assert.True(Harness.WaitFor(() => Harness.Opened().Contains("/login/auth")));
            Assert.False(ConfigManager.GetConfig().tokenIsValid);
        }
    }
}
