/*
 * Writes a message to the Windows Application event log under the TelrarioSvc source. It maps the
 * Telrario log level to an entry type and registers the source first if it is absent. Errors from
 * registering the source and from writing the entry are swallowed, so a logging failure does not
 * reach the caller.
 */
using Telrario.Common.Logs;
using System.Diagnostics;
using System;

namespace QuanoBex.Logs
{
    /// <summary>
    /// Writes entries to the Application event log
    /// </summary>
    public class EventLogger : IEventLogger
    {
        public void LogEvent(TelrarioLogLevel logLevel, string eventMessage)
        {
            EventLogEntryType entryType;
            switch (logLevel)
            {
                case TelrarioLogLevel.Verbose: entryType = EventLogEntryType.Information; break;
                case TelrarioLogLevel.Error: entryType = EventLogEntryType.Error; break;
                case TelrarioLogLevel.Info: entryType = EventLogEntryType.Information; break;
                case TelrarioLogLevel.Warning: entryType = EventLogEntryType.Warning; break;
                // Debug, Trace and any unlisted level are written as Information, as is Verbose.
                case TelrarioLogLevel.Debug:
                case TelrarioLogLevel.Trace:
                default: entryType = EventLogEntryType.Information; break;
            }

            try
            {
                if (!EventLog.SourceExists("TelrarioSvc")) { EventLog.CreateEventSource("TelrarioSvc", "Application"); }
            }
            catch (Exception) { }

            try
            {
                EventLog.WriteEntry("TelrarioSvc", eventMessage, entryType);
            }
            catch (Exception) { }
        }
    }
}
