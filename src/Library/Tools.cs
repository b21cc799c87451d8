/*
 * Helpers used across the client: paths under the program folder, a log file in the config folder,
 * time stamps, the version check against the server's init data, opening URLs, the clipboard,
 * per-user autostart through the Run key, registry reads and a desktop shortcut. The program's own
 * paths all start from GetExePath, so config, Bins and the shortcut's working directory follow the
 * exe. The autostart and registry helpers catch, log and return a fallback instead of throwing.
 * SaveLog swallows its own failures, so a log write cannot break its caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using IWshRuntimeLibrary;

namespace DalnoVia.Library
{
    public static class Tools
    {
        /// <summary>
        /// This is the per-user Run key; its value, named after the product, holds the quoted exe
        /// path.
        /// </summary>
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Serialises appends from several threads into the single log file.
        /// </summary>
        private static readonly object logLock = new object();

        /// <summary>
        /// The program's folder, without a trailing separator.
        /// </summary>
        public static string GetExePath()
        {
            // BaseDirectory normally ends with a separator; trimming it lets callers add exactly
            // one.
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        }

        public static string GetPath(string name)
        {
            return Path.Combine(GetExePath(), name);
        }

        /// <summary>
        /// A file in the program's Bins folder (the core, its rule template and GeoIP data).
        /// </summary>
        public static string GetBinsPath(string name)
        {
            return Path.Combine(GetExePath(), "Bins", name);
        }

        public static void SaveLog(string msg, Exception ex = null)
        {
            try
            {
                lock (logLock)
                {
                    // The folder is created on each call, so logging works before any config has
                    // been saved.
                    Directory.CreateDirectory(ConfigManager.filePath);
                    // Each entry holds the local time and the message, plus the exception's full
                    // text on the next line when one is given.
                    File.AppendAllText(Path.Combine(ConfigManager.filePath, "log.txt"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + msg + (ex == null ? "" : Environment.NewLine + ex) + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch
            {
            }
        }

        public static int GetTimeStamp()
        {
            // Seconds since the Unix epoch, cast to int.
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public static string GetCurrentTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string GetVersionMainNumber()
        {
            // Returns the full four-part assembly version as text.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// True when the server names a Windows client newer than this one.
        /// </summary>
        public static bool CheckVersion(LocalConfig config)
        {
            Version latest;
            return Version.TryParse(config.init.pc_client.windows_version ?? "", out latest)
                && latest > Assembly.GetExecutingAssembly().GetName().Version;
        }

        public static void OpenUrlByExplorer(string url)
        {
            try
            {
                // Mono's shell execute does not hand URLs on, so off Windows xdg-open is asked directly.
                ProcessStartInfo startInfo = Environment.OSVersion.Platform == PlatformID.Unix
                    ? new ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false }
                    : new ProcessStartInfo(url) { UseShellExecute = true };
                // The URL is quoted for xdg-open so that an ampersand or a space stays inside one
                // argument.
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                SaveLog("打开链接失败: " + url, ex);
            }
        }

        public static void SetClipboardData(string text)
        {
            // Clipboard.SetText throws on null or empty text and must run on an STA thread.
            Clipboard.SetText(text);
        }

        public static bool IsAutoRun()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
                {
                    // Autostart reads as on only when the stored value equals the current quoted
                    // exe path exactly, so a moved copy of the program reads as off.
                    return key != null && AutoRunValue().Equals(key.GetValue(Application.ProductName));
                }
            }
            catch (Exception ex)
            {
                SaveLog("读取开机启动失败", ex);
                return false;
            }
        }

        public static bool SetAutoRun(bool autoRun)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    // DeleteValue with false does nothing when the value is absent, so turning
                    // autostart off twice is harmless.
                    if (autoRun)
                        key.SetValue(Application.ProductName, AutoRunValue());
                    else
                        key.DeleteValue(Application.ProductName, false);
                }
                return true;
            }
            catch (Exception ex)
            {
                SaveLog("设置开机启动失败", ex);
                return false;
            }
        }

        private static string AutoRunValue()
        {
            // Quoted so that an exe path containing spaces stays a single command.
            return "\"" + Application.ExecutablePath + "\"";
        }

        public static string RegReadValue(string path, string name, string defaultValue)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
                {
                    // A missing key or a missing value both give defaultValue; any other value is
                    // converted to a string.
                    return key == null ? defaultValue : Convert.ToString(key.GetValue(name, defaultValue));
                }
            }
            catch (Exception ex)
            {
                SaveLog("读取注册表失败: " + path, ex);
                return defaultValue;
            }
        }

        public static void CreateShortcutOnDesktop()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // The shortcut lives on the current user's desktop and is named after the product.
            IWshShortcut shortcut = (IWshShortcut)new WshShell().CreateShortcut(Path.Combine(desktop, Application.ProductName + ".lnk"));
            shortcut.TargetPath = Application.ExecutablePath;
            shortcut.WorkingDirectory = GetExePath();
            shortcut.Description = Application.ProductName;
            // ",0" selects the first icon stored in the exe.
            shortcut.IconLocation = Application.ExecutablePath + ",0";
            shortcut.Save();
        }

        public static string TrimEx(this string value)
        {
            // Null becomes an empty string, so callers can trim without checking for null first.
            return (value ?? string.Empty).Trim();
        }
    }
}
