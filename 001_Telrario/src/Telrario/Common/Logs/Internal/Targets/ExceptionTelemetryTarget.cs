using NLog;
using NLog.Targets;

namespace Telrario.Common.Logs.Internal.Targets
{
    /// <summary>
    /// Keeps the latest logged exceptions for exception telemetry, except those logged in a flow that
    /// asked to be ignored (TelemetryLoggingExtensions.IgnoreInTelemetry).
    /// </summary>
    public class ExceptionTelemetryTarget : Target
    {
        public const string IgnoredProperty = "telrario-telemetry-ignored";

        public static CircularBuffer.CircularBuffer<LogEventInfo> RecentExceptions { get; } = new CircularBuffer.CircularBuffer<LogEventInfo>(100);

        protected override void Write(LogEventInfo logEvent)
        {
            bool ignored = logEvent.HasProperties && logEvent.Properties.TryGetValue(IgnoredProperty, out object captured)
                ? captured is true
                : TelemetryLoggingContext.Current.IsIgnoringExceptions;
            if (logEvent.Exception == null || ignored)
            {
                return;
            }

            lock (RecentExceptions)
            {
                RecentExceptions.PushBack(logEvent);
            }
        }
    }
}
