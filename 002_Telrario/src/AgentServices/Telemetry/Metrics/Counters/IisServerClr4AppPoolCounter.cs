using Telrario.Common.Telemetry.Data.Counters;

namespace Telrario.AgentServices.Telemetry.Metrics.Counters
{
    /// <summary>
    /// Metric containing the last total number of IIS Application Pools containing a Telrario Server Project using .NET Framework 4.x
    /// </summary>
    public class IisServerClr4AppPoolCounter : IntMetricCounterCurrentOnly
    {
        /// <inheritdoc />
        public override string Name { get; } = "IIS.AppPools.CLR4.Total";
    }
}
