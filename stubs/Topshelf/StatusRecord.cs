// Part of the Topshelf stand-in (see HostFactory.cs): the service's status record, read by the
// tray's ServiceController stand-in. Directory: TELRARIO_SCM_DIR, else <temp>/telrario-scm; file
// "<ServiceName>.status"; first line a System.ServiceProcess.ServiceControllerStatus name
// (StartPending, Running, StopPending, Stopped), second line the id of the process running it.
using System;
using System.IO;

namespace Topshelf
{
    internal class StatusRecord
    {
        public const string StartPending = "StartPending";
        public const string Running = "Running";
        public const string StopPending = "StopPending";
        public const string Stopped = "Stopped";

        private readonly string _file;

        public StatusRecord(string serviceName)
        {
            var dir = Environment.GetEnvironmentVariable("TELRARIO_SCM_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.Combine(Path.GetTempPath(), "telrario-scm");
            }
            _file = Path.Combine(dir, serviceName + ".status");
        }

        public void Write(string status, int processId)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            // Written whole to a side file and moved over the record, so a reader never sees half.
            var temp = _file + "." + processId + ".tmp";
            File.WriteAllText(temp, status + Environment.NewLine + processId + Environment.NewLine);
            if (File.Exists(_file))
            {
                File.Replace(temp, _file, null);
            }
            else
            {
                File.Move(temp, _file);
            }
        }

        /// <summary>
        /// The recorded status and process id; null status when there is no record.
        /// </summary>
        public (string Status, int ProcessId) Read()
        {
            try
            {
                var lines = File.ReadAllLines(_file);
                var status = lines.Length > 0 ? lines[0].Trim() : null;
                var processId = lines.Length > 1 && int.TryParse(lines[1].Trim(), out var id) ? id : 0;
                return (status, processId);
            }
            catch (IOException)
            {
                return (null, 0);
            }
        }
    }
}
