using Telrario.Common.Telemetry.Data.Counters;

namespace Telrario.AgentServices.Telemetry.Metrics.Counters
{
    /// <summary>
    /// Metric containing the last total number of IIS Application Pools containing a Telrario Server Project
    /// </summary>
    public class IisServerTotalAppPoolWithAgentCounter : IntMetricCounterCurrentOnly
    {
        /// <inheritdoc />
        public override string Name { get; } = "IIS.AppPools.AgentAttached.Total";
    }
}
