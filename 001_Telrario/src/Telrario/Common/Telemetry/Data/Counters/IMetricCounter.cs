using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Telemetry.Data.Counters
{
    /// <summary>
    /// A named value read on demand; MetricCounterCollection reports it as Name + ".Current" and,
    /// when available, Name + ".Maximum".
    /// </summary>
    public interface IMetricCounter
    {
        string Name { get; }

        Task<MetricResult> GetCurrentValue(CancellationToken cancellationToken = default);

        Task<MetricResult> GetMaximumValue(CancellationToken cancellationToken = default);
    }
}
