/*
 * Builds a name-to-value map from every registered IMetricCounter. It reads each counter's current
 * and then maximum value one after another, awaiting each read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Logs;
using NLog;

namespace Telrario.Common.Telemetry.Data.Counters
{
    /// <summary>
    /// Gathers the values of all registered counters. A counter that throws is logged and left out.
    /// </summary>
    public class MetricCounterCollection : IMetricCounterCollection
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(MetricCounterCollection));

        /// <summary>
        /// The container-supplied sequence is enumerated afresh on each GetCounters call.
        /// </summary>
        private readonly IEnumerable<IMetricCounter> _counters;

        public MetricCounterCollection(IEnumerable<IMetricCounter> counters)
        {
            _counters = counters;
        }

        public async Task<IReadOnlyDictionary<string, decimal>> GetCounters(CancellationToken cancellationToken = default)
        {
            var values = new Dictionary<string, decimal>();
            foreach (var counter in _counters)
            {
                try
                {
                    var current = await counter.GetCurrentValue(cancellationToken);
                    if (current.IsSuccess)
                    {
                        // For example, Service.Gc.Committed.Bytes adds
                        // Service.Gc.Committed.Bytes.Current; the indexer overwrites, so two
                        // counters with one name keep the later value instead of throwing.
                        values[counter.Name + ".Current"] = current.Value;
                    }

                    // If only this maximum read throws, the current value stored above stays in
                    // the map.
                    var maximum = await counter.GetMaximumValue(cancellationToken);
                    if (maximum.IsSuccess)
                    {
                        values[counter.Name + ".Maximum"] = maximum.Value;
                    }
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                    // Cancellation is kept out of the filter, so it propagates to the caller; any
                    // other failure skips only the rest of this counter.
                    Logger.Debug(e, $"Failed to read the counter '{counter.Name}'.");
                }
            }

            return values;
        }
    }
}
