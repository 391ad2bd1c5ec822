/*
 * Groups three IntMetricCounter subclasses for exception reports, nested in a static class; each
 * differs only in the metric name it reports.
 */
namespace Telrario.Common.Telemetry.Data.Counters.Implementations
{
    public static class ExceptionReportCounters
    {
        public class Sent : IntMetricCounter
        {
            public override string Name { get; } = "ExceptionReports.Sent";
        }

        public class Dropped : IntMetricCounter
        {
            public override string Name { get; } = "ExceptionReports.Dropped";
        }

        public class DuplicateException : IntMetricCounter
        {
            public override string Name { get; } = "ExceptionReports.DuplicateException";
        }
    }
}
