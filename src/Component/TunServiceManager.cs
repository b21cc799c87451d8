/*
 * Installs, starts and removes an elevated Windows service that runs a proxy core in TUN mode, and
 * also supplies that service's body. The desktop side relaunches this executable with the runas
 * verb and command-line switches, and waits for it. Install, StartInstalled and Uninstall wrap
 * sc.exe. After that, the core is controlled only through a shared state file. StartTun writes the
 * runtime config and then an "enabled <ticks>" line, and StopTun or StopTunAndWait write "disabled
 * <ticks>" or a "disable <id>" request. The service polls the file every 500 ms, starts, restarts
 * or kills the core process, and answers a "disable <id>" request with "stopped <id>".
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DalnoVia.App.Library;
using DalnoVia.Library;
using DalnoVia.Properties;

namespace DalnoVia.Component
{
    internal static class TunServiceManager
    {
        /// <summary>
        /// Shared by the manager and by CalriRaTunService, so sc.exe commands and the running
        /// service refer to the same entry.
        /// </summary>
        internal const string ServiceName = "DalnoViaTun";

        /// <summary>
        /// Config file the service's core is started with; StartTun rewrites it before every
        /// enable.
        /// </summary>
        internal static string RuntimeConfigPath
        {
            get { return Path.Combine(ConfigManager.filePath, "mihomo-tun.yaml"); }
        }

        /// <summary>
        /// Text file both processes use as a mailbox: the desktop side writes enabled, disabled or
        /// disable lines, and the service writes stopped replies.
        /// </summary>
        internal static string StatePath
        {
            get { return Path.Combine(ConfigManager.filePath, "tun-service.state"); }
        }

        internal static string GeoIpPath
        {
            get { return Path.Combine(ConfigManager.filePath, "geoip.metadb"); }
        }

        internal static string RuleTemplatePath
        {
            get { return Tools.GetBinsPath("mihomo-rule.yaml"); }
        }

        internal static string RulesPath
        {
            get { return Tools.GetPath("rules.yaml"); }
        }

        /// <summary>
        /// Copies the built-in default rules to RulesPath only when no file exists there, so user
        /// edits are never overwritten. A blank resource is rejected before any file is created.
        /// </summary>
        internal static void EnsureRulesFile()
        {
            string defaultRules = Resources.mihomo_rules;
            if (string.IsNullOrWhiteSpace(defaultRules)) throw new InvalidDataException("内置默认 rules.yaml 内容为空。");
            CreateRulesFileIfMissing(RulesPath, defaultRules);
        }

        /// <summary>
        /// FileMode.CreateNew fails if the file already exists, so a file created between the
        /// Exists check and the open is not truncated. That IOException is swallowed only when the
        /// file is now present. The file is written as UTF-8 without a byte order mark.
        /// </summary>
        private static void CreateRulesFileIfMissing(string rulesPath, string defaultRules)
        {
            if (File.Exists(rulesPath)) return;
            try
            {
                using (FileStream output = new FileStream(rulesPath, FileMode.CreateNew, FileAccess.Write, FileShare.Read))
                using (StreamWriter writer = new StreamWriter(output, new UTF8Encoding(false)))
                {
                    writer.Write(defaultRules);
                }
            }
            catch (IOException)
            {
                if (!File.Exists(rulesPath)) throw;
            }
        }

        /// <summary>
        /// Reading Status throws InvalidOperationException when no service has this name, so a
        /// successful read alone means installed; the value itself is discarded.
        /// </summary>
        internal static bool IsInstalled()
        {
            try
            {
                using (ServiceController controller = new ServiceController(ServiceName))
                {
                    var status = controller.Status;
                    return true;
                }
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing service counts as not running rather than throwing.
        /// </summary>
        private static bool IsRunning()
        {
            try
            {
                using (ServiceController controller = new ServiceController(ServiceName))
                {
                    return controller.Status == ServiceControllerStatus.Running;
                }
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Polls every 200 ms and checks once more after the timeout, so a start that lands during
        /// the last sleep still counts.
        /// </summary>
        private static bool WaitUntilRunning(TimeSpan timeout)
        {
            Stopwatch timer = Stopwatch.StartNew();
            while (timer.Elapsed < timeout)
            {
                if (IsRunning()) return true;
                Thread.Sleep(200);
            }
            return IsRunning();
        }

        private static bool WaitUntilUninstalled(TimeSpan timeout)
        {
            Stopwatch timer = Stopwatch.StartNew();
            while (timer.Elapsed < timeout)
            {
                if (!IsInstalled()) return true;
                Thread.Sleep(200);
            }
            return !IsInstalled();
        }

        /// <summary>
        /// Returns true at once, with no prompt, when the service is installed and running.
        /// Otherwise it asks, then runs this executable elevated: with --start-tun-service for an
        /// existing service, or --install-tun-service plus the core, config and state paths for a
        /// new one. Success requires exit code 0, the service present, and Running within 10
        /// seconds.
        /// </summary>
        internal static bool PromptAndInstall(IWin32Window owner)
        {
            bool installed = IsInstalled();
            if (installed && IsRunning()) return true;

            DialogResult result = MessageBox.Show(
                installed
                ? "开启代理所需的 TUN 服务当前未运行。\n\n是否使用管理员权限启动现有服务？"
                : "开启代理需要安装 TUN 系统服务并获得管理员权限。\n\n是否现在安装？安装完成后将自动启动全局模式。",
                "西部世界VPN", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (result != DialogResult.Yes) return false;

            try
            {
                Directory.CreateDirectory(ConfigManager.filePath);
                // A fresh install starts with the core off: this line has no "enabled" prefix, so
                // the watcher stops rather than starts the core.
                if (!installed) File.WriteAllText(StatePath, "disabled", Encoding.ASCII);
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Application.ExecutablePath;
                startInfo.Arguments = installed
                    ? "--start-tun-service"
                    : "--install-tun-service " + Quote(Tools.GetBinsPath("ww_mihomo.exe")) + " " + Quote(RuntimeConfigPath) + " " + Quote(StatePath);
                startInfo.UseShellExecute = true;
                startInfo.Verb = "runas";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    if (process.ExitCode == 0 && IsInstalled() && WaitUntilRunning(TimeSpan.FromSeconds(10))) return true;
                }

                MessageBox.Show("TUN 服务未能启动，请重试。", "西部世界VPN", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Win32Exception ex)
            {
                // Errors with native code 1223 end here silently, with no log and no message box;
                // any other Win32 error is only logged.
                if (ex.NativeErrorCode != 1223)
                {
                    Tools.SaveLog(ex.Message, ex);
                }
            }
            catch (Exception ex)
            {
                Tools.SaveLog(ex.Message, ex);
                MessageBox.Show("TUN 服务启动失败：" + ex.Message, "西部世界VPN", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Returns true if nothing is installed. The core is stopped through the state-file
        /// handshake before the elevated --uninstall-tun-service run. Success needs exit code 0 and
        /// the service gone within 10 seconds.
        /// </summary>
        internal static bool PromptAndUninstall(IWin32Window owner)
        {
            if (!IsInstalled()) return true;
            try
            {
                // Shut down the native core first.
                StopTunAndWait();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Application.ExecutablePath;
                startInfo.Arguments = "--uninstall-tun-service";
                startInfo.UseShellExecute = true;
                startInfo.Verb = "runas";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    if (process.ExitCode == 0 && WaitUntilUninstalled(TimeSpan.FromSeconds(10))) return true;
                }

                MessageBox.Show("TUN 服务卸载失败，请重试。", "西部世界VPN", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Win32Exception ex)
            {
                if (ex.NativeErrorCode != 1223)
                {
                    Tools.SaveLog(ex.Message, ex);
                    MessageBox.Show("TUN 服务卸载失败：" + ex.Message, "西部世界VPN", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Tools.SaveLog(ex.Message, ex);
                MessageBox.Show("TUN 服务卸载失败：" + ex.Message, "西部世界VPN", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Config must be written before the state line. The watcher reacts to the state change by
        /// starting the core with whatever is in RuntimeConfigPath at that moment. The tick suffix
        /// makes every enable a new string, so the watcher restarts the core even when it was
        /// already enabled.
        /// </summary>
        internal static void StartTun()
        {
            Directory.CreateDirectory(ConfigManager.filePath);
            bool ruleMode = Global.proxyType == ProxyType.RULE;
            // Both RULE and PAC_SKIP_CN need the GeoIP database, but only RULE loads the user
            // rules template.
            bool geoIpMode = ruleMode || Global.proxyType == ProxyType.PAC_SKIP_CN;
            string customRules = ruleMode ? LoadRuleConfig() : null;
            if (geoIpMode)
            {
                string sourceGeoIp = Tools.GetBinsPath("geoip.metadb");
                if (!File.Exists(sourceGeoIp)) throw new FileNotFoundException("缺少 TUN 规则模式所需的 GeoIP 数据库。", sourceGeoIp);
                // Only file length is compared: the database is recopied when missing or sized
                // differently, and a same-size file with different content is kept.
                if (!File.Exists(GeoIpPath) || new FileInfo(GeoIpPath).Length != new FileInfo(sourceGeoIp).Length)
                {
                    File.Copy(sourceGeoIp, GeoIpPath, true);
                }
            }
            File.WriteAllText(RuntimeConfigPath, Socks5.BuildMihomoConfig(ConfigManager.GetConfig(), true, customRules, Global.proxyType == ProxyType.PAC_SKIP_CN), new UTF8Encoding(false));
            File.WriteAllText(StatePath, "enabled " + DateTime.UtcNow.Ticks, Encoding.ASCII);
        }

        /// <summary>
        /// Requires the template to contain every marker, matched case-insensitively, and
        /// substitutes only {{RULES}}. The other placeholders are left in the returned text.
        /// rules.yaml is created from the built-in default first, if it is absent.
        /// </summary>
        private static string LoadRuleConfig()
        {
            EnsureRulesFile();
            if (!File.Exists(RuleTemplatePath)) throw new FileNotFoundException("缺少 Mihomo 规则配置文件，请确认 Bins\\mihomo-rule.yaml 已正确部署。", RuleTemplatePath);
            if (!File.Exists(RulesPath)) throw new FileNotFoundException("无法在程序目录中找到或创建 rules.yaml。", RulesPath);
            string template = File.ReadAllText(RuleTemplatePath, Encoding.UTF8);
            foreach (string marker in new string[] { "mode: rule", "tun:", "rules:", "{{RULES}}", "{{SERVER}}", "{{PORT}}", "{{PASSWORD}}" })
            {
                if (template.IndexOf(marker, StringComparison.OrdinalIgnoreCase) < 0)
                    throw new InvalidDataException("Mihomo 规则配置缺少必要内容 " + marker + "：" + RuleTemplatePath);
            }
            string rules = BuildRulesSection(File.ReadAllText(RulesPath, Encoding.UTF8));
            return template.Replace("{{RULES}}", rules);
        }

        /// <summary>
        /// Turns one-rule-per-line text into indented YAML list items. Example: "# note",
        /// "DOMAIN,a.com,PROXY", "", "MATCH,DIRECT" gives "  - DOMAIN,a.com,PROXY" and "  -
        /// MATCH,DIRECT" joined by a newline, with no trailing newline. Lines that already carry
        /// "rules:" or a leading "-" are rejected rather than double-prefixed.
        /// </summary>
        private static string BuildRulesSection(string rules)
        {
            StringBuilder builder = new StringBuilder();
            int count = 0;
            using (StringReader reader = new StringReader(rules))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string trimmed = line.Trim();
                    if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
                    if (string.Equals(trimmed, "rules:", StringComparison.OrdinalIgnoreCase) || trimmed.StartsWith("-"))
                        throw new InvalidDataException("rules.yaml 每行只能包含规则内容，不能包含 rules: 或 - 前缀：" + RulesPath);
                    if (count > 0) builder.AppendLine();
                    builder.Append("  - ");
                    builder.Append(trimmed);
                    count++;
                }
            }
            // A file of only blanks and comments would yield an empty rules list, so it is
            // refused.
            if (count == 0) throw new InvalidDataException("rules.yaml 中没有可用规则：" + RulesPath);
            return builder.ToString();
        }

        /// <summary>
        /// Fire-and-forget: writes the disabled line and returns without waiting for the core to
        /// exit. Write errors are logged, not thrown.
        /// </summary>
        internal static void StopTun()
        {
            try
            {
                Directory.CreateDirectory(ConfigManager.filePath);
                File.WriteAllText(StatePath, "disabled " + DateTime.UtcNow.Ticks, Encoding.ASCII);
            }
            catch (Exception ex)
            {
                Tools.SaveLog(ex.Message, ex);
            }
        }

        /// <summary>
        /// Skips the handshake when the service is not running, since nothing would answer. The
        /// request id is the current tick count; only a reply carrying that same id ends the wait,
        /// so a stale "stopped" line from an earlier request cannot satisfy it. After 5 seconds it
        /// logs and returns anyway.
        /// </summary>
        internal static void StopTunAndWait()
        {
            if (!IsRunning()) return;
            try
            {
                Directory.CreateDirectory(ConfigManager.filePath);
                string requestId = DateTime.UtcNow.Ticks.ToString();
                string request = "disable " + requestId;
                string expected = "stopped " + requestId;
                File.WriteAllText(StatePath, request, Encoding.ASCII);
                Stopwatch timer = Stopwatch.StartNew();
                while (timer.Elapsed < TimeSpan.FromSeconds(5))
                {
                    // The service writes "stopped <id>", matching the expected string built from
                    // the same id.
                    if (File.Exists(StatePath) && string.Equals(File.ReadAllText(StatePath), expected, StringComparison.OrdinalIgnoreCase)) return;
                    Thread.Sleep(100);
                }
                Tools.SaveLog("等待 TUN 核心停止确认超时。");
            }
            catch (Exception ex)
            {
                Tools.SaveLog(ex.Message, ex);
            }
        }

        internal static int Install(string mihomoPath, string configPath, string statePath)
        {
            // The service runs with system rights, so it runs copies of this program and the core
            // kept in Program Files, where only administrators can write.
            string serviceFolder = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), "DalnoVia");
            Directory.CreateDirectory(serviceFolder);
            string exeName = Path.GetFileName(Application.ExecutablePath);
            // Copies every DLL, every file whose name starts with the executable's name (the exe
            // plus any companions), and the core. Existing copies are overwritten, so reinstalling
            // refreshes them.
            foreach (string file in Directory.GetFiles(Tools.GetExePath(), "*.dll").Concat(Directory.GetFiles(Tools.GetExePath(), exeName + "*")).Concat(new string[] { mihomoPath }))
                File.Copy(file, Path.Combine(serviceFolder, Path.GetFileName(file)), true);
            // The service command line relaunches the copied executable with --tun-service and the
            // copied core, while config and state stay at the caller's paths.
            string binaryPath = Quote(Path.Combine(serviceFolder, exeName)) + " --tun-service " + Quote(Path.Combine(serviceFolder, Path.GetFileName(mihomoPath))) + " " + Quote(configPath) + " " + Quote(statePath);
            int exitCode = RunSc("create", ServiceName, "binPath=", binaryPath, "start=", "auto", "DisplayName=", "DalnoVia TUN Service");
            // When create exits with 1073, the existing entry is reconfigured with the same
            // settings instead. Any other nonzero code is returned before the description and
            // start steps.
            if (exitCode == 1073) exitCode = RunSc("config", ServiceName, "binPath=", binaryPath, "start=", "auto", "DisplayName=", "DalnoVia TUN Service");
            if (exitCode != 0) return exitCode;
            RunSc("description", ServiceName, "Provides elevated Mihomo TUN networking for DalnoVia.");
            exitCode = RunSc("start", ServiceName);
            const int ERROR_SERVICE_ALREADY_RUNNING = 1056;
            // A service that is already running counts as success.
            return exitCode == ERROR_SERVICE_ALREADY_RUNNING ? 0 : exitCode;
        }

        internal static int StartInstalled()
        {
            int exitCode = RunSc("start", ServiceName);
            const int ERROR_SERVICE_ALREADY_RUNNING = 1056;
            return exitCode == ERROR_SERVICE_ALREADY_RUNNING ? 0 : exitCode;
        }

        /// <summary>
        /// Stop exit codes 0, 1060 and 1062 let deletion proceed; any other stop failure is
        /// returned. After delete, a missing service or one already marked for deletion both count
        /// as success.
        /// </summary>
        internal static int Uninstall()
        {
            const int ERROR_SERVICE_DOES_NOT_EXIST = 1060;
            int exitCode = RunSc("stop", ServiceName);
            if (exitCode != 0 && exitCode != ERROR_SERVICE_DOES_NOT_EXIST && exitCode != 1062) return exitCode;
            exitCode = RunSc("delete", ServiceName);
            const int ERROR_SERVICE_MARKED_FOR_DELETE = 1072;
            return exitCode == ERROR_SERVICE_DOES_NOT_EXIST || exitCode == ERROR_SERVICE_MARKED_FOR_DELETE ? 0 : exitCode;
        }

        /// <summary>
        /// Runs sc.exe from the system directory with every argument quoted, and returns its exit
        /// code. Because binaryPath already holds quotes, it becomes one argument with those inner
        /// quotes escaped.
        /// </summary>
        private static int RunSc(params string[] arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = Path.Combine(Environment.SystemDirectory, "sc.exe");
            startInfo.Arguments = string.Join(" ", Array.ConvertAll(arguments, Quote));
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Wraps the value in double quotes and backslash-escapes inner quotes; null becomes an
        /// empty quoted string. Example: a"b becomes "a\"b".
        /// </summary>
        private static string Quote(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }
    }

    /// <summary>
    /// Service body that follows the state file and owns the core process. Its only control input
    /// is the file at statePath.
    /// </summary>
    internal sealed class CalriRaTunService : ServiceBase
    {
        private readonly string mihomoPath;
        private readonly string configPath;
        private readonly string statePath;
        private Thread worker;
        /// <summary>
        /// Read by the watcher loop on every pass; volatile so the loop sees OnStop's write.
        /// </summary>
        private volatile bool stopping;
        /// <summary>
        /// Core process; replaced or cleared under coreLock by RestartCore and OnStop.
        /// </summary>
        private Process core;
        /// <summary>
        /// Starts empty so the first pass always acts on whatever the file says.
        /// </summary>
        private string lastState = string.Empty;
        /// <summary>
        /// Message of the last logged failure, used to suppress repeats.
        /// </summary>
        private string lastError;
        private readonly object coreLock = new object();

        internal CalriRaTunService(string mihomoPath, string configPath, string statePath)
        {
            // Must equal the name the manager registers with sc.exe.
            ServiceName = TunServiceManager.ServiceName;
            CanStop = true;
            this.mihomoPath = mihomoPath;
            this.configPath = configPath;
            this.statePath = statePath;
        }

        /// <summary>
        /// Returns immediately and leaves polling to a background thread, so the service control
        /// manager sees a prompt start.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            stopping = false;
            worker = new Thread(WatchState) { IsBackground = true, Name = "TUN state watcher" };
            worker.Start();
        }

        protected override void OnStop()
        {
            // Under the lock, so the watcher cannot start a core after this stops it.
            lock (coreLock)
            {
                stopping = true;
                StopCore();
            }
            // Waits at most 3 seconds; the background thread cannot keep the process alive past
            // that.
            if (worker != null) worker.Join(3000);
        }

        /// <summary>
        /// Acts only when the file text changes, compared ordinally. A missing file reads as
        /// "disabled". Any non-enabled text stops the core. "disabled &lt;ticks&gt;" does not match
        /// the "disable " prefix because its eighth character is d, not a space, so it gets no
        /// reply.
        /// </summary>
        private void WatchState()
        {
            while (!stopping)
            {
                try
                {
                    string state = File.Exists(statePath) ? File.ReadAllText(statePath) : "disabled";
                    if (!string.Equals(state, lastState, StringComparison.Ordinal))
                    {
                        lastState = state;
                        if (state.StartsWith("enabled", StringComparison.OrdinalIgnoreCase))
                        {
                            RestartCore();
                        }
                        else
                        {
                            StopCore();
                            if (state.StartsWith("disable ", StringComparison.OrdinalIgnoreCase))
                            {
                                // Echoes the request id after "stopped "; StopTunAndWait polls for
                                // exactly this text.
                                File.WriteAllText(statePath, "stopped " + state.Substring("disable ".Length), Encoding.ASCII);
                                // Re-read so the service's own write is not seen as a new change
                                // on the next pass.
                                lastState = File.ReadAllText(statePath);
                            }
                        }
                    }
                    // While enabled, restart the core if it has exited,
                    // without rewriting the state file.
                    else if (state.StartsWith("enabled", StringComparison.OrdinalIgnoreCase))
                    {
                        // Restarts a core that died, or never started because a file was missing,
                        // every 500 ms while the state stays enabled.
                        if (core == null || core.HasExited) RestartCore();
                    }
                    // A clean pass clears the suppression, so the same failure recurring later is
                    // logged again.
                    lastError = null;
                }
                catch (Exception ex)
                {
                    // Logged once while the same failure repeats every pass.
                    if (ex.Message != lastError) Tools.SaveLog(ex.Message, ex);
                    lastError = ex.Message;
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Holding coreLock with the stopping check means a core cannot be started after OnStop has
        /// killed the last one. When the core or config file is missing, core stays null and the
        /// watcher retries. Example: configPath C:\x\mihomo-tun.yaml gives arguments -d "C:\x" -f
        /// "C:\x\mihomo-tun.yaml".
        /// </summary>
        private void RestartCore()
        {
            lock (coreLock)
            {
                StopCore();
                if (stopping || !File.Exists(mihomoPath) || !File.Exists(configPath)) return;
                core = Process.Start(new ProcessStartInfo
                {
                    FileName = mihomoPath,
                    Arguments = "-d " + Quote(Path.GetDirectoryName(configPath)) + " -f " + Quote(configPath),
                    WorkingDirectory = Path.GetDirectoryName(configPath),
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                });
            }
        }

        /// <summary>
        /// Kills the core and waits up to 3 seconds for it to exit. Errors from an already-exited
        /// or inaccessible process are swallowed. The finally always disposes and clears the field,
        /// so the next RestartCore starts fresh.
        /// </summary>
        private void StopCore()
        {
            try
            {
                if (core != null && !core.HasExited)
                {
                    core.Kill();
                    core.WaitForExit(3000);
                }
            }
            catch
            {
            }
            finally
            {
                if (core != null) core.Dispose();
                core = null;
            }
        }

        /// <summary>
        /// Same quoting as the manager's helper: surrounding quotes, backslash-escaped inner
        /// quotes, null as empty.
        /// </summary>
        private static string Quote(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }
    }
}
