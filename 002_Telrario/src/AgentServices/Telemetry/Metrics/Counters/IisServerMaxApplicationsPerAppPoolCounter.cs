using Telrario.Common.Telemetry.Data.Counters;

namespace Telrario.AgentServices.Telemetry.Metrics.Counters
{
    /// <summary>
    /// Metric containing the last maximum number of applications per IIS Application Pool
    /// </summary>
    public class IisServerMaxApplicationsPerAppPoolCounter : IntMetricCounterCurrentOnly
    {
        /// <inheritdoc />
        public override string Name { get; } = "IIS.AppPools.ApplicationsPerPool.Max";
    }
}
