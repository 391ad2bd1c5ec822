using System.Diagnostics;
using Telrario.Common.Utilities;

namespace Telrario.Common.Logs.Internal.Util
{
    public interface ILogFileUniqueId
    {
        string Value { get; }
    }

    /// <summary>
    /// Keeps the log files of processes running side by side apart: the process id in base 36.
    /// </summary>
    public class LogFileUniqueId : ILogFileUniqueId
    {
        public string Value { get; } = Base36.Encode(Process.GetCurrentProcess().Id);
    }
}
