/*
 * These tests drive the tun service in two ways: through the program's install, start and
 * uninstall switches together with sc.exe, and by calling the service's start and stop handlers
 * directly while the state file is rewritten. Each test gets a freshly emptied folder holding a
 * one-proxy core config and a state file that reads "enabled 1". Private members (IsRunning,
 * OnStart, OnStop and the core field) are reached by reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using DalnoVia.Component;
using DalnoVia.Library;
using Xunit;

namespace DalnoVia.Tests
{
    public class TunServiceTests : AppTest
    {
        /// <summary>
        /// The constructor deletes and recreates this folder before each test, so a test never sees
        /// a log or state left by an earlier one.
        /// </summary>
        private readonly string folder = Path.Combine(Harness.Bin, "service");
        private readonly string config;
        private readonly string state;

        /// <summary>
        /// A core config naming a proxy, and the state file saying enabled.
        /// </summary>
        public TunServiceTests()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            config = Path.Combine(folder, "mihomo-tun.yaml");
            state = Path.Combine(folder, "tun-service.state");
            File.WriteAllText(config, "proxies:\n  - name: PROXY\n    server: 127.0.0.1\n    port: 20001\n");
            File.WriteAllText(state, "enabled 1");
        }

        internal static bool IsRunning()
        {
            // IsRunning is private and static, so Invoke gets a null target, and its result is
            // cast to bool.
            return (bool)typeof(TunServiceManager).GetMethod("IsRunning", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void ServiceSwitchesInstallStartAndUninstallThroughSc()
        {
            // Each path is wrapped in quotes so that a space in a path does not split it into two
            // arguments.
            Assert.Equal(0, Harness.Run("--install-tun-service \"" + Tools.GetBinsPath("ww_mihomo.exe") + "\" \"" + config + "\" \"" + state + "\""));
            Assert.True(TunServiceManager.IsInstalled());
            Assert.True(Harness.WaitFor(() => File.Exists(Path.Combine(folder, "ww_mihomo.log"))));
            // The service runs the copies kept in Program Files, not the files of the user's folder.
            string copies = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), "DalnoVia");
            // The pid file sits in a temp subfolder named after the service, and Trim drops any
            // trailing newline before the pid goes into the /proc path.
            string pid = File.ReadAllText(Path.Combine(Path.GetTempPath(), "sc-stand-in", TunServiceManager.ServiceName, "pid")).Trim();
            // /proc cmdline separates arguments with NUL bytes, so this checks that the program
            // copy, --tun-service and the core copy are consecutive arguments.
            Assert.Contains(copies + "/DalnoVia.exe\0--tun-service\0" + copies + "/ww_mihomo.exe\0", File.ReadAllText("/proc/" + pid + "/cmdline"));

            // The service is stopped through sc directly, so that --start-tun-service is shown to
            // bring it back.
            using (Process stop = Process.Start("sc.exe", "stop " + TunServiceManager.ServiceName))
            {
                stop.WaitForExit();
                Assert.Equal(0, stop.ExitCode);
            }
            Assert.False(IsRunning());
            Assert.Equal(0, Harness.Run("--start-tun-service"));
            Assert.True(IsRunning());

            Assert.Equal(0, Harness.Run("--uninstall-tun-service"));
            Assert.False(TunServiceManager.IsInstalled());
        }

        [Fact]
        public void ServiceFollowsTheStateFileAndAnswersDisable()
        {
            CalriRaTunService service = new CalriRaTunService(Tools.GetBinsPath("ww_mihomo.exe"), config, state);
            MethodInfo onStart = typeof(CalriRaTunService).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo onStop = typeof(CalriRaTunService).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance);

            // OnStart takes a string array of arguments, so an empty one is passed inside the
            // object array.
            onStart.Invoke(service, new object[] { new string[0] });
            try
            {
                Assert.True(Harness.WaitFor(() => Harness.Field<Process>(service, "core") != null && File.Exists(Path.Combine(folder, "ww_mihomo.log"))));

                // The service is expected to answer "disable 42" by rewriting the file as "stopped
                // 42", keeping the number, and by clearing core.
                File.WriteAllText(state, "disable 42");
                Assert.True(Harness.WaitFor(() => File.ReadAllText(state) == "stopped 42"));
                Assert.Null(Harness.Field<Process>(service, "core"));
            }
            finally
            {
                // This runs even when an assertion fails, so the core started by OnStart does not
                // outlive the test.
                onStop.Invoke(service, null);
            }
        }
    }
}
