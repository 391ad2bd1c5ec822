using Telrario.Common.Telemetry.Data.Counters;

namespace Telrario.AgentServices.Telemetry.Metrics.Counters
{
    /// <summary>
    /// Metric containing the last total number of applications within a .NET server that are using the agent
    /// </summary>
    public class IisServerTotalAnalyzedApplicationCounter : IntMetricCounterCurrentOnly
    {
        /// <inheritdoc />
        public override string Name { get; } = "IIS.Applications.Analyzed.Total";
    }
}
