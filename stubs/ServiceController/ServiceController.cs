// Stand-in for System.ServiceProcess.ServiceController (the Windows service control manager),
// which Mono does not implement. It reports a service's status from a status record file written
// by the service host: directory TELRARIO_SCM_DIR, else <temp>/telrario-scm; file
// "<ServiceName>.status" whose first line is a ServiceControllerStatus name. No file means the
// service is not installed. Only the members the tray calls are here.
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        private readonly string _serviceName;

        public ServiceController(string name)
        {
            _serviceName = name;
        }

        /// <summary>
        /// Status is read from the record on every call, so there is no cached value to refresh.
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// Throws InvalidOperationException when there is no record, as the real class does for a
        /// service that is not installed.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("TELRARIO_SCM_DIR");
                var file = Path.Combine(string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "telrario-scm") : dir, _serviceName + ".status");
                string line;
                try
                {
                    line = File.ReadAllLines(file).FirstOrDefault();
                }
                catch (IOException)
                {
                    line = null;
                }

                if (!Enum.TryParse(line?.Trim(), out ServiceControllerStatus status))
                {
                    throw new InvalidOperationException($"Service {_serviceName} was not found on computer '.'.");
                }

                return status;
            }
        }

        public void Dispose()
        {
        }
    }
}
