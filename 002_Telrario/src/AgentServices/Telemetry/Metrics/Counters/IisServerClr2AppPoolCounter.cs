using Telrario.Common.Telemetry.Data.Counters;

namespace Telrario.AgentServices.Telemetry.Metrics.Counters
{
    /// <summary>
    /// Metric containing the last total number of IIS Application Pools containing a Telrario Server Project using .NET Framework 2.x
    /// </summary>
    public class IisServerClr2AppPoolCounter : IntMetricCounterCurrentOnly
    {
        /// <inheritdoc />
        public override string Name { get; } = "IIS.AppPools.CLR2.Total";
    }
}
