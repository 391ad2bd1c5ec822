using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Telemetry.Data.Counters
{
    /// <summary>
    /// Base of the counters: a counter without a maximum reports only its current value.
    /// </summary>
    public abstract class BaseMetricCounter : IMetricCounter
    {
        public abstract string Name { get; }

        public abstract Task<MetricResult> GetCurrentValue(CancellationToken cancellationToken = default);

        public virtual Task<MetricResult> GetMaximumValue(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(MetricResult.Failure());
        }
    }
}
