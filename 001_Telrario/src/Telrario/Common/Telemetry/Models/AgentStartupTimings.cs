namespace Telrario.Common.Telemetry.Models
{
    /// <summary>
    /// Startup durations in milliseconds; each applies only when its Valid flag is set.
    /// </summary>
    public class AgentStartupTimings
    {
        public bool ValidProfilerStartupTime { get; set; }

        public long ProfilerStartupTime { get; set; }

        public bool ValidSensorInitializationTime { get; set; }

        public long SensorInitializationTime { get; set; }

        public bool ValidFirstRequestTime { get; set; }

        public long FirstRequestTime { get; set; }
    }
}
