using Telrario.Common.Telemetry.Models;

namespace Telrario.Common.Telemetry.Data.Counters.Implementations
{
    public interface IAgentStartupMetricTracker
    {
        /// <summary>
        /// Sets the startup counters from the timings that are valid.
        /// </summary>
        void UpdateMetrics(AgentStartupTimings metrics);
    }
}
