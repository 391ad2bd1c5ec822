/*
 * Holds one request's start time, taken from the clock at construction, plus a status code that
 * defaults to OK and an optional exception. Both are set through fluent methods that return this
 * same instance, so the calls can be chained.
 */
using System;
using System.Net;
using Telrario.Common.Wrappers;

namespace Telrario.Common.Telemetry.Data.Counters.Implementations
{
    public class RequestMetricContext : IRequestMetricContext
    {
        public DateTimeOffset StartTime { get; }
        public HttpStatusCode StatusCode { get; private set; } = HttpStatusCode.OK;
        public Exception? Exception { get; private set; }
        
        public RequestMetricContext(IClockWrap dateTimeWrap)
        {
            StartTime = dateTimeWrap.Now();
        }

        public IRequestMetricContext WithStatusCode(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
            return this;
        }

        public IRequestMetricContext WithException(Exception exception)
        {
            Exception = exception;
            return this;
        }
    }
}
