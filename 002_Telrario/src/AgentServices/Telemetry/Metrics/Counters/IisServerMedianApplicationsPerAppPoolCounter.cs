using Telrario.Common.Telemetry.Data.Counters;

namespace Telrario.AgentServices.Telemetry.Metrics.Counters
{
    /// <summary>
    /// Metric containing the last median number of applications per IIS Application Pool
    /// </summary>
    public class IisServerMedianApplicationsPerAppPoolCounter : IntMetricCounterCurrentOnly
    {
        /// <inheritdoc />
        public override string Name { get; } = "IIS.AppPools.ApplicationsPerPool.Median";
    }
}
