/*
 * A thread-safe int count that subclasses raise through Increment and report as their current
 * value.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Telemetry.Data.Counters
{
    /// <summary>
    /// A count that only grows, starting at zero.
    /// </summary>
    public abstract class IntMetricCounter : BaseMetricCounter
    {
        private int _count;

        public void Increment()
        {
            // Interlocked keeps concurrent increments from being lost.
            Interlocked.Increment(ref _count);
        }

        public override Task<MetricResult> GetCurrentValue(CancellationToken cancellationToken = default)
        {
            // Volatile.Read returns the latest count; the int widens to double and then becomes a
            // decimal inside MetricResult.Success.
            return Task.FromResult(MetricResult.Success(Volatile.Read(ref _count)));
        }
    }
}
