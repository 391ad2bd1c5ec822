/*
 * Records telemetry for outgoing communication requests through a start/stop pair. StartRequest
 * bumps the request count and returns a context stamped with the clock's current time. The caller
 * attaches a status code or exception to that context and later passes it to StopRequest.
 * StopRequest measures the elapsed time, increments exactly one of four latency buckets, adds the
 * elapsed milliseconds to a running total, and counts server errors and exceptions. A request that
 * is started but never stopped adds to the request count only.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using Telrario.Common.Wrappers;

namespace Telrario.Common.Telemetry.Data.Counters.Implementations
{
    public class CommunicationMetricTracker : ICommunicationMetricTracker
    {
        private readonly IClockWrap          _clockWrap;
        private readonly CommunicationRequestCounter         _communicationRequestCounter;
        private readonly CommunicationRequestTotalTimeCounter _communicationRequestTotalTimeCounter;
        private readonly CommunicationServerErrorCounter      _communicationServerErrorCounter;
        private readonly CommunicationResponseTimeLessThan100MsCounter _communicationCountResponseTimeLessThan100MsCounter;
        private readonly CommunicationResponseTimeLessThan1_000MsCounter _communicationCountResponseTimeLessThan1_000MsCounter;
        private readonly CommunicationResponseTimeLessThan10_000MsCounter _communicationCountResponseTimeLessThan10_000MsCounter;
        private readonly CommunicationResponseTimeGreaterThan10_000MsCounter _communicationResponseTimeGreaterThan10_000MsCounter;
        private readonly CommunicationExceptionCounter _communicationExceptionCounter;

        public CommunicationMetricTracker(
            IClockWrap          clockWrap,
            CommunicationRequestCounter         communicationRequestCounter,
            CommunicationRequestTotalTimeCounter communicationRequestTotalTimeCounter,
            CommunicationServerErrorCounter      communicationServerErrorCounter,
            CommunicationResponseTimeLessThan100MsCounter communicationCountResponseTimeLessThan100MsCounter,
            CommunicationResponseTimeLessThan1_000MsCounter communicationCountResponseTimeLessThan1_000MsCounter,
            CommunicationResponseTimeLessThan10_000MsCounter communicationCountResponseTimeLessThan10_000MsCounter,
            CommunicationResponseTimeGreaterThan10_000MsCounter communicationResponseTimeGreaterThan10_000MsCounter,
            CommunicationExceptionCounter communicationExceptionCounter)
        {
            _clockWrap                    = clockWrap;
            _communicationRequestCounter  = communicationRequestCounter;
            _communicationRequestTotalTimeCounter = communicationRequestTotalTimeCounter;
            _communicationServerErrorCounter = communicationServerErrorCounter;
            _communicationCountResponseTimeLessThan100MsCounter = communicationCountResponseTimeLessThan100MsCounter;
            _communicationCountResponseTimeLessThan1_000MsCounter = communicationCountResponseTimeLessThan1_000MsCounter;
            _communicationCountResponseTimeLessThan10_000MsCounter = communicationCountResponseTimeLessThan10_000MsCounter;
            _communicationResponseTimeGreaterThan10_000MsCounter = communicationResponseTimeGreaterThan10_000MsCounter;
            _communicationExceptionCounter = communicationExceptionCounter;
        }

        /// <summary>
        /// Must be paired with a StopRequest call on the returned context; the start time comes
        /// from the same clock wrapper that StopRequest reads, so both ends use one time source.
        /// </summary>
        public IRequestMetricContext StartRequest()
        {
            _communicationRequestCounter.Increment();
            return new RequestMetricContext(_clockWrap);
        }

        public void StopRequest(IRequestMetricContext context)
        {
            var executionTime = _clockWrap.Now() - context.StartTime;

            // The buckets use strict less-than bounds: 99 ms lands in the under-100 bucket,
            // exactly 100 ms and 999 ms land in the under-1,000 bucket, and 10,000 ms or more
            // lands in the greater-than bucket.
            if (executionTime.TotalMilliseconds < 100)
            {
                _communicationCountResponseTimeLessThan100MsCounter.Increment();
            }
            else if (executionTime.TotalMilliseconds < 1_000)
            {
                _communicationCountResponseTimeLessThan1_000MsCounter.Increment();
            }
            else if (executionTime.TotalMilliseconds < 10_000)
            {
                _communicationCountResponseTimeLessThan10_000MsCounter.Increment();
            }
            else 
            {
                _communicationResponseTimeGreaterThan10_000MsCounter.Increment();
            }
            
            // The cast drops fractional milliseconds, so a 250.9 ms request adds 250 to the
            // running total.
            _communicationRequestTotalTimeCounter.Increment((long)executionTime.TotalMilliseconds);

            // Matches any status of 500 or above; because the context defaults to OK, a request
            // with no status set is never counted as a server error.
            if (context.StatusCode >= HttpStatusCode.InternalServerError)
            {
                _communicationServerErrorCounter.Increment();
            }

            // Checked separately from the status, so one request can increment both the
            // server-error counter and the exception counter.
            if (context.Exception != null)
            {
                _communicationExceptionCounter.Increment();
            }
        }
    }
}
