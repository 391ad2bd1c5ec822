using System.Threading;
using Telrario.Common.Telemetry.Models;

namespace Telrario.Common.Telemetry.Services.Metrics
{
    public interface IMetricsCollector
    {
        /// <summary>
        /// Queues a measurement for sending; ignored once queuing is disabled or the queue is full.
        /// </summary>
        void Add(TelemetryMeasurement measurement);

        /// <summary>
        /// Waits for the next queued measurement; cancellation throws OperationCanceledException.
        /// </summary>
        TelemetryMeasurement BlockingTake(CancellationToken cancellationToken);

        void DisableQueuing();
    }
}
