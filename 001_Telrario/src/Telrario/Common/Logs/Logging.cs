/*
 * Holds one process-wide NLog logger named "Global", created at type initialisation.
 */
using Telrario.Common.Wrappers;
using NLog;
using NLog.Layouts;

namespace Telrario.Common.Logs
{
    public static class Logging
    {
        public static ILogger GlobalLogger { get; } = NLogManager.CreateLogger("Global");
    }
}
