/*
 * Starts the process in one of two roles. Four exact argument forms install, start, uninstall or
 * host the TUN service, set the exit code and return before any UI check. Otherwise it logs,
 * rejects 32-bit systems, enables DPI awareness, installs exception loggers, makes sure the rules
 * file exists, registers the protocol and offers a desktop shortcut. A named mutex then decides
 * the role: the first instance runs MainForm with the arguments, while a later one only checks a
 * callback token or warns that the client is already running.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DalnoVia.App.Library;
using DalnoVia.Business;
using DalnoVia.Component;
using DalnoVia.Library;
using System.Threading;

namespace DalnoVia
{
    static class Program
    {
        /// <summary>
        /// Declared so that DPI awareness can be turned on before any window is created.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetProcessDPIAware")]
        private static extern bool SetProcessDPIAware();

        
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Argument counts must match exactly; for example, "--start-tun-service" with an extra
            // argument falls through to the normal GUI start.
            if (args.Length == 4 && args[0] == "--install-tun-service")
            {
                Environment.ExitCode = TunServiceManager.Install(args[1], args[2], args[3]);
                return;
            }
            if (args.Length == 1 && args[0] == "--start-tun-service")
            {
                Environment.ExitCode = TunServiceManager.StartInstalled();
                return;
            }
            if (args.Length == 1 && args[0] == "--uninstall-tun-service")
            {
                Environment.ExitCode = TunServiceManager.Uninstall();
                return;
            }
            if (args.Length == 4 && args[0] == "--tun-service")
            {
                // Blocks here while the process runs as the service host, using the three values
                // passed on the command line.
                System.ServiceProcess.ServiceBase.Run(
                    new CalriRaTunService(args[1], args[2], args[3]));
                return;
            }

            Tools.SaveLog("程序运行目录 : " + Tools.GetExePath());
            //判断是否是64位
            if (!Environment.Is64BitOperatingSystem)
            {
                // Exit(0) ends the process right after the message.
                MessageBox.Show("暂不支持32位操作系统运行", "西部世界VPN");
                Environment.Exit(0);
            }

            //判断是否是win7以上
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6)
            {
                // Vista or higher
                // 设置软件DPI自适应
                SetProcessDPIAware();
            }

            // UI-thread exceptions go to ThreadException and are only logged, so the message loop
            // keeps running. The AppDomain handler only logs.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            try
            {
                // A failure here only warns; startup continues without the rules file.
                TunServiceManager.EnsureRulesFile();
            }
            catch (Exception ex)
            {
                Tools.SaveLog("初始化 rules.yaml 失败", ex);
                MessageBox.Show("无法在程序目录创建 rules.yaml：\n" + ex.Message, "西部世界VPN", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            //注册协议
            ConfigManager.RegistryProtocol();

            // The shortcut is offered only when no config file exists yet; the && skips the prompt
            // otherwise.
            if (!File.Exists(ConfigManager.fullPath) && MessageBox.Show("是否创建桌面快捷方式？", "西部世界VPN", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Tools.CreateShortcutOnDesktop();//创建桌面快捷方式
            }

            if (!IsDuplicateInstance())
            {
                Tools.SaveLog("Main exe start up " + Tools.GetVersionMainNumber());
                string lang = Tools.RegReadValue("Software\\CalriRaVPNGUI", "CurrentLanguage", "zh-Hans");
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Blocks until the tray application's message loop ends.
                Application.Run(new MainForm(args));
            }
            else
            {
                // A second launch with a callback argument has it processed here, prompting only
                // when the token is invalid, and then this process exits.
                if (args.Length == 1)
                {
                    var config = ConfigManager.InitConfig(args);
                    if (!config.tokenIsValid)//Token失效,重新进入登录页
                    {
                        if (MessageBox.Show("客户端账号已失效，请重新绑定", "西部世界VPN", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            Tools.OpenUrlByExplorer(config.init.app_h5_pages.go_login_auth);
                        }
                    }
                }
                else
                {
                    MainView.ShowWarning($"西部世界VPN 已经运行，请查看托盘区");
                }
            }
        }//Main

        /// <summary>
        /// 判断是否为重复实例
        /// </summary>
        /// <returns></returns>
        public static bool IsDuplicateInstance()
        {
            var processFullName = Tools.GetExePath();

            // Backslashes are replaced because a backslash in a kernel object name is read as a
            // namespace separator. The name is per executable path, so copies in different folders
            // do not block each other.
            processFullName = processFullName.Replace(@"\", @"/");

            bool bFirstRun;
            // Kept in Global so the mutex stays referenced, and thus held, for the life of the
            // process.
            Global.mutexObj = new System.Threading.Mutex(false, processFullName, out bFirstRun);
            return !bFirstRun;
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Logs UI-thread exceptions routed here by CatchException mode.
            Tools.SaveLog("Application_ThreadException", e.Exception);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logs exceptions from non-UI threads.
            Tools.SaveLog("CurrentDomain_UnhandledException", (Exception)e.ExceptionObject);
        }
    }
}
