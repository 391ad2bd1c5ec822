/*
 * Declares the metric counters that CommunicationMetricTracker drives; each one only supplies the
 * name its value is reported under, and the counting itself comes from the IntMetricCounter or
 * LongMetricCounter base.
 */
namespace Telrario.Common.Telemetry.Data.Counters.Implementations
{
    public class CommunicationRequestCounter : IntMetricCounter
    {
        public override string Name => "communicationRequestCount";
    }

    /// <summary>
    /// Uses the long-based counter because it sums milliseconds across all requests rather than
    /// counting them; for example, 1,000 requests of 3 seconds each already add 3,000,000.
    /// </summary>
    public class CommunicationRequestTotalTimeCounter : LongMetricCounter
    {
        public override string Name => "communicationRequestTotalTimeMs";
    }

    public class CommunicationServerErrorCounter : IntMetricCounter
    {
        public override string Name => "communicationServerErrorCount";
    }

    public class CommunicationResponseTimeLessThan100MsCounter : IntMetricCounter
    {
        public override string Name => "communicationCountResponseTimeLessThan100Ms";
    }

    public class CommunicationResponseTimeLessThan1_000MsCounter : IntMetricCounter
    {
        public override string Name => "communicationCountResponseTimeLessThan1_000Ms";
    }

    public class CommunicationResponseTimeLessThan10_000MsCounter : IntMetricCounter
    {
        public override string Name => "communicationCountResponseTimeLessThan10_000Ms";
    }

    public class CommunicationResponseTimeGreaterThan10_000MsCounter : IntMetricCounter
    {
        public override string Name => "communicationCountResponseTimeGreaterThan10_000Ms";
    }

    public class CommunicationExceptionCounter : IntMetricCounter
    {
        public override string Name => "communicationExceptionCount";
    }
}
