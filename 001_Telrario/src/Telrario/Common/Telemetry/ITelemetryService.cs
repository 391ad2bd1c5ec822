/*
 * Declares the two ways telemetry leaves the agent: one measurement, or a batch of exception
 * reports with occurrence counts, each answered with a TelemetrySubmissionResult.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Telemetry.Models;

namespace Telrario.Common.Telemetry
{
    public interface ITelemetryService
    {
        Task<TelemetrySubmissionResult> SubmitMeasurement(TelemetryMeasurement measurement, CancellationToken cancellationToken = default);

        Task<TelemetrySubmissionResult> SubmitExceptionReports(IReadOnlyCollection<ExceptionReportWithOccurrences> exceptionReports, CancellationToken cancellationToken = default);
    }
}
