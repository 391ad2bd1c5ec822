using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Telemetry.Data.Counters
{
    /// <summary>
    /// The last value set, or a failure while none is set (a negative value means not set).
    /// </summary>
    public abstract class LongMetricValue : BaseMetricCounter
    {
        private long _value = -1;

        public void Set(long value)
        {
            Interlocked.Exchange(ref _value, value);
        }

        public override Task<MetricResult> GetCurrentValue(CancellationToken cancellationToken = default)
        {
            var value = Interlocked.Read(ref _value);
            return Task.FromResult(value >= 0 ? MetricResult.Success(value) : MetricResult.Failure());
        }
    }
}
