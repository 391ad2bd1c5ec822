/*
 * Counts outgoing communication requests and records their timing in injected counters.
 * StartRequest counts the request and returns a context stamped with the clock's start time. The
 * caller may attach a status code or exception to that context, then hands it back to StopRequest.
 * StopRequest adds the elapsed milliseconds to a running total and increments exactly one of four
 * duration buckets. It also counts server-error statuses and exceptions.
 */
using Telrario.Common.Wrappers;
using System;
using System.Net;

namespace Telrario.Common.Telemetry.Data.Counters.Implementations
{
    public interface ICommunicationMetricTracker
    {
        IRequestMetricContext StartRequest();
        void StopRequest(IRequestMetricContext context);
    }

    /// <summary>
    /// A mutable per-request record carried from StartRequest to StopRequest. The With methods
    /// return the same instance, so calls can be chained.
    /// </summary>
    public interface IRequestMetricContext
    {
        DateTimeOffset StartTime { get; }
        HttpStatusCode StatusCode { get; }
        Exception? Exception { get; }

        IRequestMetricContext WithStatusCode(HttpStatusCode statusCode);
        IRequestMetricContext WithException(Exception exception);
    }

    public class CommunicationRequestCounter : IntMetricCounter
    {
        public override string Name => "communicationRequestCount";
    }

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

    public class CommunicationMetricTracker : ICommunicationMetricTracker
    {
        /// <summary>
        /// The same clock supplies both the start stamp, through RequestMetricContext, and the stop
        /// time, so a duration is the difference of two readings from one source.
        /// </summary>
        private readonly IClockWrap _clockWrap;
        private readonly CommunicationRequestCounter _communicationRequestCounter;
        private readonly CommunicationRequestTotalTimeCounter _communicationRequestTotalTimeCounter;
        private readonly CommunicationServerErrorCounter _communicationServerErrorCounter;
        private readonly CommunicationResponseTimeLessThan100MsCounter _communicationCountResponseTimeLessThan100MsCounter;
        private readonly CommunicationResponseTimeLessThan1_000MsCounter _communicationCountResponseTimeLessThan1_000MsCounter;
        private readonly CommunicationResponseTimeLessThan10_000MsCounter _communicationCountResponseTimeLessThan10_000MsCounter;
        private readonly CommunicationResponseTimeGreaterThan10_000MsCounter _communicationResponseTimeGreaterThan10_000MsCounter;
        private readonly CommunicationExceptionCounter _communicationExceptionCounter;

        public CommunicationMetricTracker(
            IClockWrap clockWrap,
            CommunicationRequestCounter communicationRequestCounter,
            CommunicationRequestTotalTimeCounter communicationRequestTotalTimeCounter,
            CommunicationServerErrorCounter communicationServerErrorCounter,
            CommunicationResponseTimeLessThan100MsCounter communicationCountResponseTimeLessThan100MsCounter,
            CommunicationResponseTimeLessThan1_000MsCounter communicationCountResponseTimeLessThan1_000MsCounter,
            CommunicationResponseTimeLessThan10_000MsCounter communicationCountResponseTimeLessThan10_000MsCounter,
            CommunicationResponseTimeGreaterThan10_000MsCounter communicationResponseTimeGreaterThan10_000MsCounter,
            CommunicationExceptionCounter communicationExceptionCounter)
        {
            _clockWrap = clockWrap;
            _communicationRequestCounter = communicationRequestCounter;
            _communicationRequestTotalTimeCounter = communicationRequestTotalTimeCounter;
            _communicationServerErrorCounter = communicationServerErrorCounter;
            _communicationCountResponseTimeLessThan100MsCounter = communicationCountResponseTimeLessThan100MsCounter;
            _communicationCountResponseTimeLessThan1_000MsCounter = communicationCountResponseTimeLessThan1_000MsCounter;
            _communicationCountResponseTimeLessThan10_000MsCounter = communicationCountResponseTimeLessThan10_000MsCounter;
            _communicationResponseTimeGreaterThan10_000MsCounter = communicationResponseTimeGreaterThan10_000MsCounter;
            _communicationExceptionCounter = communicationExceptionCounter;
        }

        /// <summary>
        /// The request is counted at start, so a request that is never stopped still appears in the
        /// request count but in no duration bucket.
        /// </summary>
        public IRequestMetricContext StartRequest()
        {
            _communicationRequestCounter.Increment();
            return new RequestMetricContext(_clockWrap);
        }

        /// <summary>
        /// Expects a context from StartRequest. Passing the same context twice adds its timing to
        /// the total and to a bucket twice.
        /// </summary>
        public void StopRequest(IRequestMetricContext context)
        {
            // Elapsed time is now minus the context's start. A later start than now would give a
            // negative duration, which lands in the under-100 ms bucket.
            var duration = _clockWrap.Now() - context.StartTime;

            // The cast drops fractional milliseconds; for example, 250.9 ms adds 250 to the total.
            _communicationRequestTotalTimeCounter.Increment((long)duration.TotalMilliseconds);

            // The first bound the duration falls under picks the bucket. For example, 99.9 ms goes
            // to the under-100 counter, 100 ms to under-1,000, 9,999 ms to under-10,000, and
            // 10,000 ms or more to the last counter.
            if (duration.TotalMilliseconds < 100)
            {
                _communicationCountResponseTimeLessThan100MsCounter.Increment();
            }
            else if (duration.TotalMilliseconds < 1000)
            {
                _communicationCountResponseTimeLessThan1_000MsCounter.Increment();
            }
            else if (duration.TotalMilliseconds < 10000)
            {
                _communicationCountResponseTimeLessThan10_000MsCounter.Increment();
            }
            else
            {
                _communicationResponseTimeGreaterThan10_000MsCounter.Increment();
            }

            // The context's status defaults to OK, so a request whose status was never set is not
            // counted. Any code of 500 or above, such as 503, is counted.
            if ((int)context.StatusCode >= 500)
            {
                _communicationServerErrorCounter.Increment();
            }

            // Checked independently of the status, so one request can increment both the
            // server-error and exception counters.
            if (context.Exception != null)
            {
                _communicationExceptionCounter.Increment();
            }
        }
    }

    /// <summary>
    /// StartTime is fixed when the context is built, which StartRequest does right after counting
    /// the request.
    /// </summary>
    public class RequestMetricContext : IRequestMetricContext
    {
        public DateTimeOffset StartTime { get; }
        public HttpStatusCode StatusCode { get; private set; } = HttpStatusCode.OK;
        public Exception? Exception { get; private set; }

        public RequestMetricContext(IClockWrap dateTimeWrap) => StartTime = dateTimeWrap.Now();

        /// <summary>
        /// Overwrites any earlier status; only the last value set before StopRequest is judged.
        /// </summary>
        public IRequestMetricContext WithStatusCode(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
            return this;
        }

        /// <summary>
        /// StopRequest checks only whether an exception is present, so setting several still counts
        /// once.
        /// </summary>
        public IRequestMetricContext WithException(Exception exception)
        {
            Exception = exception;
            return this;
        }
    }
}
