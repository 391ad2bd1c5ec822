using Telrario.Common.Telemetry.Data.Counters;

namespace Telrario.AgentServices.Telemetry.Metrics.Counters
{
    /// <summary>
    /// Metric containing the last total number of applications within a .NET server that are using .NET Framework 2.x
    /// </summary>
    public class IisServerClr2ApplicationCounter : IntMetricCounterCurrentOnly
    {
        /// <inheritdoc />
        public override string Name { get; } = "IIS.Applications.CLR2.Total";
    }
}
