/*
 * Sets up one shared environment for every test in the process: recording scripts ahead of stubs/
 * on PATH, the Python API server on a free loopback port, and a background thread that records and
 * answers the program's boxes. StartOnce runs lazily from Reset, which every AppTest constructor
 * calls, so the first test starts everything and later tests only clear state. The seen and
 * requests lists are filled on other threads and read by tests under the same locks. WaitFor and
 * Pump keep the WinForms message queue moving on the test thread while a test waits for those
 * threads or for the program's callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DalnoVia.App.Model;
using DalnoVia.Business;
using DalnoVia.Library;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalnoVia.Tests
{
    /// <summary>
    /// Runs the program's code against stubs/api_server.py, with stubs/ on PATH and before it a
    /// recording xdg-open and notepad.exe. Every message box is answered with Answer; the text of
    /// each box and balloon is kept, and so is each request the API stand-in prints.
    /// </summary>
    internal static class Harness
    {
        /// <summary>
        /// Walks up from the test assembly's folder to the first directory that holds stubs/.
        /// </summary>
        internal static readonly string Repo = FindRepo();
        /// <summary>
        /// The process id in the name keeps two test runs from sharing one Bin folder and its
        /// opened file.
        /// </summary>
        internal static readonly string Bin = Path.Combine(Path.GetTempPath(), "dalnovia-tests-" + Process.GetCurrentProcess().Id);
        /// <summary>
        /// Stays null until StartOnce has run, so it also serves as the started flag.
        /// </summary>
        internal static string Root;
        /// <summary>
        /// Read by the AnswerBoxes thread each time it closes a MessageBoxForm; a test sets No
        /// before a click to decline, and Reset puts Yes back.
        /// </summary>
        internal static DialogResult Answer = DialogResult.Yes;
        /// <summary>
        /// Written only by the AnswerBoxes thread and read by Seen, so every access takes its lock.
        /// </summary>
        private static readonly List<string> seen = new List<string>();
        /// <summary>
        /// One entry per stdout line of the Python server; a null line arrives as "".
        /// </summary>
        private static readonly List<string> requests = new List<string>();

        /// <summary>
        /// Done once, outside the type initializer: the reader threads use this class's fields.
        /// </summary>
        private static void StartOnce()
        {
            // There is no lock here; this works because the assembly attribute runs tests one at a
            // time.
            if (Root != null) return;
            Directory.CreateDirectory(Bin);
            foreach (string name in new[] { "xdg-open", "notepad.exe" })
            {
                // Each script appends its own name and its arguments as one line to Bin/opened, so
                // Opened() shows lines such as "xdg-open <url>" or "notepad.exe <path>".
                File.WriteAllText(Path.Combine(Bin, name), "#!/bin/sh\necho \"$(basename \"$0\") $*\" >> \"" + Path.Combine(Bin, "opened") + "\"\n");
                // The scripts must be executable, or the PATH lookup skips them.
                Process.Start("chmod", "+x \"" + Path.Combine(Bin, name) + "\"").WaitForExit();
            }
            // Bin comes first so its scripts shadow any real xdg-open or notepad.exe, then stubs/;
            // ':' is the Unix PATH separator.
            Environment.SetEnvironmentVariable("PATH", Bin + ":" + Path.Combine(Repo, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            // Anything the program places under ProgramFiles lands inside the per-process Bin
            // folder.
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Bin, "programs"));

            int port = FreePort();
            Root = "http://127.0.0.1:" + port;
            // The server gets the port as its argument and runs from Repo so the relative script
            // path resolves.
            Process api = Process.Start(new ProcessStartInfo("python3", "stubs/api_server.py " + port)
            {
                WorkingDirectory = Repo,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The handler runs on a thread-pool thread, hence the lock.
            api.OutputDataReceived += (s, e) => { lock (requests) requests.Add(e.Data ?? ""); };
            api.BeginOutputReadLine();
            // Kills the server when the test domain unloads so it does not outlive the run.
            AppDomain.CurrentDomain.DomainUnload += (s, e) => api.Kill();
            Global.ApiRootUrl = Root;
            // The server's first printed line is taken as the sign that it is listening; startup
            // fails the test after WaitFor's 10-second default.
            Assert.True(WaitFor(() => { lock (requests) return requests.Count > 0; }), "API stand-in did not start");

            // A background thread does not keep the test process alive when the tests finish.
            new Thread(AnswerBoxes) { IsBackground = true }.Start();
        }

        internal static int FreePort()
        {
            // Port 0 makes the OS pick an unused loopback port; the listener is stopped right away
            // so the caller can bind it.
            TcpListener free = new TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        private static string FindRepo()
        {
            // TrimEnd('/') matters because GetDirectoryName of "a/b/" returns "a/b", which would
            // loop forever on the same folder.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        private static void AnswerBoxes()
        {
            // Forms already handled, so each box's text is recorded once and each box is answered
            // once.
            HashSet<Form> done = new HashSet<Form>();
            while (true)
            {
                Thread.Sleep(50);
                Form[] forms;
                // OpenForms is enumerated off the UI thread and can throw if it changes meanwhile;
                // the loop simply tries again on the next tick.
                try { forms = Application.OpenForms.Cast<Form>().ToArray(); } catch { continue; }
                foreach (Form form in forms.Where(f => !done.Contains(f) && f.IsHandleCreated))
                {
                    // Forms with neither a msgbox_text nor a text field are skipped without being
                    // added to done, so they are checked again on every tick.
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)
                        ?? form.GetType().GetField("text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text == null) continue;
                    done.Add(form);
                    lock (seen) seen.Add(text.GetValue(form) as string);
                    // Only MessageBoxForm is answered; other forms that carry text, such as
                    // balloons, are only recorded. BeginInvoke sets DialogResult on the form's own
                    // thread, which ends a modal dialog.
                    if (form.GetType().Name == "MessageBoxForm")
                        form.BeginInvoke(new MethodInvoker(() => form.DialogResult = Answer));
                }
            }
        }

        /// <summary>
        /// Fresh state: no config, the core stopped, the settings' defaults, nothing seen yet.
        /// </summary>
        internal static void Reset()
        {
            StartOnce();
            // Stops any core a previous test left running before its config is deleted.
            VpnService.StopAll();
            // Removing the whole config directory makes the next ConfigManager read start from
            // defaults.
            if (Directory.Exists(ConfigManager.filePath)) Directory.Delete(ConfigManager.filePath, true);
            // File.Delete does not throw when the file is missing, so Reset is fine on the first
            // run.
            File.Delete(Path.Combine(Bin, "opened"));
            Global.proxyType = ProxyType.DIRECT;
            Global.vpnServiceEnabled = false;
            Global.socks5LocalPort = 1080;
            Global.socks5LocalAddr = "127.0.0.1";
            Answer = DialogResult.Yes;
            lock (seen) seen.Clear();
            lock (requests) requests.Clear();
        }

        /// <summary>
        /// Stores the account of the token and the node list, as a login and a menu refresh do.
        /// </summary>
        internal static LocalConfig Bind(string token)
        {
            // Builds the config from a login callback URL as the program's arguments, the same
            // path a real protocol launch takes.
            LocalConfig config = ConfigManager.InitConfig(new[] { "dalnovia://login?token=" + token });
            NodeApi.GetApiData(config);
            // Both refresh stamps set to now, so a menu opened right after does not fetch again
            // (see MenuRefreshFetchesAccountAndNodesOnlyAfterTheirIntervals).
            config.update_user_time = config.test_delay_time = Tools.GetTimeStamp();
            ConfigManager.UpdateConfig(config);
            return config;
        }

        internal static bool Seen(string text)
        {
            // Substring match over all recorded texts; forms whose text was null are skipped.
            lock (seen) return seen.Any(s => s != null && s.Contains(text));
        }

        internal static int Requests(string path)
        {
            // Substring count, so a request with a query string, or one whose path extends the
            // given one, is counted too.
            lock (requests) return requests.Count(r => r.Contains("GET " + path));
        }

        internal static string Opened()
        {
            string path = Path.Combine(Bin, "opened");
            // "" means nothing has been opened since Reset.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        internal static string Config(string name)
        {
            string path = Path.Combine(ConfigManager.filePath, name);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>
        /// Pumps the UI thread until the condition holds or the time is up.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            Stopwatch timer = Stopwatch.StartNew();
            while (timer.Elapsed.TotalSeconds < seconds)
            {
                // The condition is checked before the first pump, so one that already holds
                // returns at once.
                if (condition()) return true;
                // Runs the queued messages of the test thread, including BeginInvoke callbacks and
                // timers of forms created on it.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // A final check after time runs out still counts a condition that became true during
            // the last sleep.
            return condition();
        }

        internal static void Pump(int milliseconds)
        {
            Stopwatch timer = Stopwatch.StartNew();
            // Waits the full time whatever happens; used where there is nothing to wait for but
            // queued work.
            while (timer.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        internal static T Field<T>(object owner, string name)
        {
            // Passing a Type reads a static field with a null target; a misspelled name ends in a
            // NullReferenceException from GetField.
            Type type = owner as Type ?? owner.GetType();
            return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .GetValue(owner is Type ? null : owner);
        }

        /// <summary>
        /// A one-reply server for what the stand-in never sends; its root URL.
        /// </summary>
        internal static string Serve(string body)
        {
            // Answers exactly one request with body as UTF-8 and then stops serving; a second
            // request gets no reply.
            string root = "http://127.0.0.1:" + FreePort();
            System.Net.HttpListener listener = new System.Net.HttpListener();
            listener.Prefixes.Add(root + "/");
            listener.Start();
            listener.BeginGetContext(result =>
            {
                System.Net.HttpListenerContext context = listener.EndGetContext(result);
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }, null);
            return root;
        }

        internal static string Xdotool(string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        internal static int Run(string arguments)
        {
            // Runs the built DalnoVia.exe under mono from its own folder and returns its exit
            // code.
            using (Process process = Process.Start(new ProcessStartInfo("mono", "DalnoVia.exe " + arguments)
            {
                WorkingDirectory = Tools.GetExePath(),
                UseShellExecute = false
            }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }

    /// <summary>
    /// A test that starts from Harness.Reset and closes the tray forms it opened.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// Only forms opened through Start; Dispose releases them.
        /// </summary>
        private readonly List<Form> forms = new List<Form>();

        protected AppTest()
        {
            // Each test starts from a fresh config and empty records.
            Harness.Reset();
        }

        protected MainForm Start(params string[] args)
        {
            MainForm form = new MainForm(args);
            forms.Add(form);
            form.Show();
            // 300 ms lets the form's startup work that was queued on the UI thread run before the
            // test asserts.
            Harness.Pump(300);
            return form;
        }

        protected static ToolStripMenuItem Item(MainForm form, string name)
        {
            // The menu items are non-public fields of MainForm, read by name.
            return Harness.Field<ToolStripMenuItem>(form, name);
        }

        /// <summary>
        /// Opens and closes the tray menu, as a right click does, and lets its refresh run.
        /// </summary>
        protected static void OpenMenu(MainForm form)
        {
            ContextMenuStrip menu = form.VpnIcon.ContextMenuStrip;
            menu.Show(0, 0);
            menu.Close();
            // 500 ms gives the refresh started by opening the menu time to finish.
            Harness.Pump(500);
        }

        public void Dispose()
        {
            // Lets pending callbacks run before the forms are disposed; the core is stopped last
            // so it does not carry over into the next test.
            Harness.Pump(300);
            foreach (Form form in forms) form.Dispose();
            VpnService.StopAll();
        }
    }
}
