/*
 * Runs hourly under the background job server. Each run asks the counter collection for a
 * name-to-value map and, unless it is empty, wraps it in a TelemetryMeasurement named "counters"
 * and adds it to the collector. The job keeps no state of its own between runs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Processing;
using Telrario.Common.Telemetry.Models;
using Telrario.Common.Telemetry.Services.Metrics;

namespace Telrario.Common.Telemetry.Data.Counters
{
    /// <summary>
    /// Reads the counters each interval and queues them as one measurement for
    /// MetricsProcessingServer to send.
    /// </summary>
    public class CounterRefreshJob : IBackgroundJob
    {
        private readonly IMetricCounterCollection _counterCollection;
        private readonly IMetricsCollector _collector;

        public CounterRefreshJob(IMetricCounterCollection counterCollection, IMetricsCollector collector)
        {
            _counterCollection = counterCollection;
            _collector = collector;
        }

        /// <inheritdoc />
        public TimeSpan Interval { get; } = TimeSpan.FromHours(1);

        /// <inheritdoc />
        public string Name { get; } = nameof(CounterRefreshJob);

        /// <inheritdoc />
        public async Task Process(CancellationToken cancellationToken, BackgroundJobContext jobContext)
        {
            // The collection already leaves out counters that fail or have no value, so this map
            // may lack keys or be empty.
            var counters = await _counterCollection.GetCounters(cancellationToken);
            // An empty map queues nothing; for example, when every counter fails, no measurement
            // is added for that run.
            if (counters.Any())
            {
                _collector.Add(new TelemetryMeasurement("counters", counters));
            }
        }
    }
}
