/*
 * Declares a RestEase client that posts batches of metric measurements or exception reports to the
 * telemetry endpoint. It hands the raw HTTP response back for the caller to check.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using RestEase;
using RestEase.Implementation;
using Telrario.Common.Telemetry.Clients;
using Telrario.Common.Telemetry.Clients.RestEaseGeneratedTypes;

// Lets RestClient.For use the generated implementation in RestEaseGeneratedTypes.
[assembly: RestEaseInterfaceImplementation(typeof(ITelemetryClient), typeof(Implementation_1_ITelemetryClient))]

namespace Telrario.Common.Telemetry.Clients
{
    /// <summary>
    /// The telemetry endpoint. Non-success status codes come back as the response.
    /// </summary>
    [AllowAnyStatusCode]
    public interface ITelemetryClient
    {
        /// <summary>
        /// Whatever value is set here is sent as the User-Agent header on each request.
        /// </summary>
        [Header("User-Agent")]
        string UserAgent { get; set; }

        /// <summary>
        /// UrlEncode = false keeps slashes in path, so "a/b" posts to api/v1/telemetry/metrics/a/b
        /// rather than to one encoded segment.
        /// </summary>
        [Post("api/v1/telemetry/metrics/{path}")]
        Task<HttpResponseMessage> SubmitMeasurement([Path(UrlEncode = false)] string path, [Body] IReadOnlyCollection<SubmitMeasurementPayLoad> measurements, CancellationToken cancellationToken = default);

        [Post("api/v1/telemetry/exceptions/{path}")]
        Task<HttpResponseMessage> SubmitExceptionReports([Path(UrlEncode = false)] string path, [Body] IReadOnlyCollection<SubmitExceptionReportPayLoad> reports, CancellationToken cancellationToken = default);
    }
}
