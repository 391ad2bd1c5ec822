using Telrario.Common.Logs;
using System.Diagnostics;

namespace Telrario.AgentServices.Logs
{
    /// <summary>
    /// Writes directly to eventlog
    /// </summary>
    public class EventLogger : IEventLogger
    {
        public void LogEvent(TelrarioLogLevel logLevel, string eventMessage)
        {
            // Map Telrario log levels to their NET equivalents
            var eventToLog = EventLogEntryType.Information;
            // Levels not listed keep the Information default, so a new level still gets written.
            switch (logLevel)
            {
                case TelrarioLogLevel.Verbose:
                    eventToLog = EventLogEntryType.Information;
                    break;
                case TelrarioLogLevel.Warning:
                    eventToLog = EventLogEntryType.Warning;
                    break;
                case TelrarioLogLevel.Debug:
                    eventToLog = EventLogEntryType.Information;
                    break;
                case TelrarioLogLevel.Info:
                    eventToLog = EventLogEntryType.Information;
                    break;
                case TelrarioLogLevel.Error:
                    eventToLog = EventLogEntryType.Error;
                    break;
            }

            try
            {
                // Checking or creating a source usually needs administrator rights; a failure is
                // ignored, and the write below is still tried.
                if (!EventLog.SourceExists("TelrarioSvc"))
                {
                    EventLog.CreateEventSource("TelrarioSvc", "Application");
                }
            }
            catch
            {
                // Don't crash if the event source can't be looked up or created
            }
            try
            { 
                // Every failure is swallowed, so logging can never take down the caller and lost
                // messages give no sign.
                EventLog.WriteEntry("TelrarioSvc", eventMessage, eventToLog);
            }
            catch
            {
                // Don't crash if we can't write to eventlog
            }
        }
    }
}
