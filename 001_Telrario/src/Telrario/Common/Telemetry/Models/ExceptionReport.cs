/*
 * Holds the fields of one logged exception, which ExceptionReportMapper copies into a payload, and
 * pairs a report with a count.
 */
using System;

namespace Telrario.Common.Telemetry.Models
{
    /// <summary>
    /// One logged exception, as sent by TelemetryService.SubmitExceptionReports.
    /// </summary>
    public class ExceptionReport
    {
        public DateTimeOffset Timestamp { get; set; }

        public string LoggerName { get; set; }

        public string Message { get; set; }

        public string ExceptionType { get; set; }

        public string StackTrace { get; set; }
    }

    /// <summary>
    /// Pairs a report with how often it was seen.
    /// </summary>
    public class ExceptionReportWithOccurrences
    {
        public ExceptionReport Report { get; set; }

        public int Occurrences { get; set; }
    }
}
