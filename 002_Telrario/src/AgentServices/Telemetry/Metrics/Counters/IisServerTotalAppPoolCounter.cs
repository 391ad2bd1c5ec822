using Telrario.Common.Telemetry.Data.Counters;

namespace Telrario.AgentServices.Telemetry.Metrics.Counters
{
    /// <summary>
    /// Metric containing the last total number of IIS Application Pools
    /// </summary>
    public class IisServerTotalAppPoolCounter : IntMetricCounterCurrentOnly
    {
        /// <inheritdoc />
        public override string Name { get; } = "IIS.AppPools.Total";
    }
}
