/*
 * A bounded queue of measurements: producers add without waiting, one consumer blocks on Take, and
 * disabling drops what is queued and refuses later adds.
 */
using System.Collections.Concurrent;
using System.Threading;
using Telrario.Common.Telemetry.Models;

namespace Telrario.Common.Telemetry.Services.Metrics
{
    /// <summary>
    /// The queue between the producers of measurements and MetricsProcessingServer.
    /// </summary>
    public class MetricsCollector : IMetricsCollector
    {
        private const int Capacity = 100;

        private readonly BlockingCollection<TelemetryMeasurement> _queue = new BlockingCollection<TelemetryMeasurement>(Capacity);
        /// <summary>
        /// volatile, so a flag set by DisableQueuing is seen by Add on other threads.
        /// </summary>
        private volatile bool _queuingDisabled;

        public void Add(TelemetryMeasurement measurement)
        {
            if (!_queuingDisabled)
            {
                // With 100 items queued TryAdd returns false at once, so the 101st measurement is
                // dropped instead of blocking its producer.
                _queue.TryAdd(measurement);
            }
        }

        public TelemetryMeasurement BlockingTake(CancellationToken cancellationToken)
        {
            return _queue.Take(cancellationToken);
        }

        public void DisableQueuing()
        {
            _queuingDisabled = true;
            while (_queue.TryTake(out _))
            {
            }
        }
    }
}
