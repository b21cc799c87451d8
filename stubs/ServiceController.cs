// Stand-in for System.ServiceProcess.ServiceController, compiled into DalnoVia off Windows only
// (Mono's throws NotImplementedException). It reads the services that stubs/sc.exe keeps in
// $TMPDIR/sc-stand-in/<name>/: no folder is no service, a live pid in its pid file is Running.
using System;
using System.IO;

namespace System.ServiceProcess
{
    public class ServiceController : IDisposable
    {
        private readonly string folder;

        public ServiceController(string name)
        {
            folder = Path.Combine(Path.GetTempPath(), "sc-stand-in", name);
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!Directory.Exists(folder)) throw new InvalidOperationException("Service " + Path.GetFileName(folder) + " was not found on computer '.'.");
                string pidFile = Path.Combine(folder, "pid");
                string pid = File.Exists(pidFile) ? File.ReadAllText(pidFile).Trim() : "";
                return pid.Length > 0 && Directory.Exists("/proc/" + pid) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public void Dispose()
        {
        }
    }
}
