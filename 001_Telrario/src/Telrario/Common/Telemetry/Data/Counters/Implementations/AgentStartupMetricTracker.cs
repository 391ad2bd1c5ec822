/*
 * Defines three LongMetricValue subclasses that differ only in the metric name they report, and a
 * tracker that copies agent startup timings into instances of them. The tracker receives the three
 * counters from its constructor. Each UpdateMetrics call writes only the timings whose matching
 * Valid flag is true, so a counter whose timing is invalid keeps its previous value. A null
 * timings object is logged at debug level and changes nothing.
 */
using Telrario.Common.Logs;
using Telrario.Common.Serialization;
using Telrario.Common.Telemetry.Models;
using NLog;

namespace Telrario.Common.Telemetry.Data.Counters.Implementations
{
    /// <summary>
    /// mutable counter to track the progress of the agent
    /// </summary>
    public class ProfilerInitializationCounter: LongMetricValue
    {
        public override string Name { get; } = "profilerInitializationMsecs";
    }

    /// <summary>
    /// mutable counter to track the progress of the agent
    /// </summary>
    public class SensorInitializationCounter : LongMetricValue
    {
        public override string Name { get; } = "sensorInitializationMsecs";
    }

    /// <summary>
    /// mutable counter to track the progress of the agent
    /// </summary>
    public class FirstRequestCounter : LongMetricValue
    {
        public override string Name { get; } = "firstRequestMsecs";
    }

    /// <summary>
    ///  Tracks stats regarding hooking pipeline and hook execution.
    /// </summary>
    public class AgentStartupMetricTracker : IAgentStartupMetricTracker
    {
        /// <summary>
        /// A single logger is shared by all tracker instances.
        /// </summary>
        private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(AgentStartupMetricTracker));

        private readonly ProfilerInitializationCounter _profilerInitializationCounter;
        private readonly SensorInitializationCounter _sensorInitializationCounter;
        private readonly FirstRequestCounter _firstRequestCounter;

        public AgentStartupMetricTracker(
            ProfilerInitializationCounter profilerInitializationCounter,
            SensorInitializationCounter sensorInitializationCounter,
            FirstRequestCounter firstRequestCounter)
        {
            _profilerInitializationCounter = profilerInitializationCounter;
            _sensorInitializationCounter = sensorInitializationCounter;
            _firstRequestCounter = firstRequestCounter;
        }

        /// <inheritdoc />
        public void UpdateMetrics(AgentStartupTimings metrics)
        {
            // A null argument returns early, so it never reaches the serializer or the counters.
            if (metrics == null)
            {
                Logger.Debug("AgentStartupTimings are null, unable to create metrics");
                return;
            }

            // The lambda form means the timings are serialized to JSON only when trace logging is
            // enabled.
            Logger.Trace(() => "Updated Metrics: " + JsonUtil.SerializeObject(metrics));
            if (metrics.ValidProfilerStartupTime)
            {
                // Set replaces the stored value; calling UpdateMetrics again with a valid time
                // overwrites the earlier one.
                _profilerInitializationCounter.Set(metrics.ProfilerStartupTime);
            }

            if (metrics.ValidSensorInitializationTime)
            {
                _sensorInitializationCounter.Set(metrics.SensorInitializationTime);
            }

            // Each timing is checked on its own, so one valid field is recorded even if the others
            // are invalid.
            if (metrics.ValidFirstRequestTime)
            {
                _firstRequestCounter.Set(metrics.FirstRequestTime);
            }
        }
    }
}
