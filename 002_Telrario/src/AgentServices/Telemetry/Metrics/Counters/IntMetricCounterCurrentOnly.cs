using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Telemetry.Data.Counters;

namespace Telrario.AgentServices.Telemetry.Metrics.Counters
{
    /// <summary>
    /// Metric reporting the last count that was set, or a failure while no count is set
    /// </summary>
    public abstract class IntMetricCounterCurrentOnly : BaseMetricCounter
    {
        /// <summary>
        /// A negative count means no count is set, so -1 is the sentinel and negative counts passed
        /// in are reported as failures.
        /// </summary>
        private int _count = -1;

        /// <inheritdoc />
        public override Task<MetricResult> GetCurrentValue(CancellationToken cancellationToken = new CancellationToken())
        {
            // The field is read once so the check and the reported value agree if another thread
            // sets or cancels the count between them.
            var count = _count;
            if (count >= 0)
            {
                return Task.FromResult(MetricResult.Success(count));
            }

            return Task.FromResult(MetricResult.Failure());
        }

        public void SetCurrentCount(int count)
        {
            _count = count;
        }

        public void CancelCountReporting()
        {
            _count = -1;
        }
    }
}
