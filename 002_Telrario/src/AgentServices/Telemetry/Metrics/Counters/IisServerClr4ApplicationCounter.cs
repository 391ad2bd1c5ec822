using Telrario.Common.Telemetry.Data.Counters;

namespace Telrario.AgentServices.Telemetry.Metrics.Counters
{
    /// <summary>
    /// Metric containing the last total number of applications within a .NET server that are using .NET Framework 4.x
    /// </summary>
    public class IisServerClr4ApplicationCounter : IntMetricCounterCurrentOnly
    {
        /// <inheritdoc />
        public override string Name { get; } = "IIS.Applications.CLR4.Total";
    }
}
