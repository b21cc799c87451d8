/*
 * Runs the proxy core that fits Global.proxyType. Restart first stops everything. For RULE,
 * PAC_SKIP_CN and TUN it then starts the TUN service. For MANUAL it writes a config file and
 * launches the core as a child process, keeping it in core so StopAll can kill it later. DIRECT
 * and GLOBAL match no case, so after Restart nothing runs for them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using DalnoVia.Component;
using DalnoVia.Library;

namespace DalnoVia.Business
{
    /// <summary>
    /// Starts and stops the mihomo core for the current mode: the TUN modes through the TUN
    /// service, manual mode as a child process of this program.
    /// </summary>
    public static class VpnService
    {
        /// <summary>
        /// Holds only the manual-mode process; it is null when none was started or after StopAll.
        /// </summary>
        private static Process core;

        internal static string ManualConfigPath
        {
            get { return Path.Combine(ConfigManager.filePath, "mihomo-manual.yaml"); }
        }

        public static void Restart()
        {
            StopAll();
            switch (Global.proxyType)
            {
                case ProxyType.RULE:
                case ProxyType.PAC_SKIP_CN:
                case ProxyType.TUN:
                    TunServiceManager.StartTun();
                    break;
                case ProxyType.MANUAL:
                    Directory.CreateDirectory(ConfigManager.filePath);
                    // The file is rewritten on every start from the saved config, with no tun
                    // section, no custom rules and China not skipped. It is written as UTF-8
                    // without a BOM.
                    File.WriteAllText(ManualConfigPath, Socks5.BuildMihomoConfig(ConfigManager.GetConfig(), false, null, false), new UTF8Encoding(false));
                    Process process = Process.Start(new ProcessStartInfo
                    {
                        FileName = Tools.GetBinsPath("ww_mihomo.exe"),
                        Arguments = "-d \"" + ConfigManager.filePath + "\" -f \"" + ManualConfigPath + "\"",
                        WorkingDirectory = ConfigManager.filePath,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    });
                    // A core that exits within 500 ms counts as a failed start. The exception
                    // leaves core null, as StopAll set it.
                    if (process.WaitForExit(500))
                    {
                        throw new InvalidOperationException("mihomo 已退出，退出码 " + process.ExitCode);
                    }
                    core = process;
                    break;
            }
        }

        public static void StopAll()
        {
            try
            {
                if (core != null && !core.HasExited)
                {
                    core.Kill();
                    core.WaitForExit(3000);
                }
            }
            catch (Exception ex)
            {
                Tools.SaveLog(ex.Message, ex);
            }
            // Cleared even when Kill threw. The TUN service is then stopped whichever mode was
            // running.
            core = null;
            TunServiceManager.StopTun();
        }
    }
}
