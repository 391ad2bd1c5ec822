/*
 * Reports how many seconds the current process has been running, as a double; for example, a
 * process started 90 seconds ago yields 90.0.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Telemetry.Data.Counters.Implementations
{
    /// <summary>
    /// mutable counter to track the amount of time that have passed within the process.
    /// </summary>
    public class ProcessUptimeCounter : BaseMetricCounter
    {
        public override string Name { get; } = "Process.Uptime.Seconds";

        /// <summary>
        /// The Process object is fetched on first use and then reused by every call and instance.
        /// </summary>
        private static readonly Lazy<Process> CurrentProcess = new Lazy<Process>(Process.GetCurrentProcess);

        public override Task<MetricResult> GetCurrentValue(CancellationToken cancellationToken = new CancellationToken()) 
        {
            Process process = CurrentProcess.Value;
            // Process.StartTime is in local time, so it is subtracted from DateTime.Now rather
            // than UtcNow.
            TimeSpan timeDifference = DateTime.Now - process.StartTime;
            return Task.FromResult(MetricResult.Success(timeDifference.TotalSeconds));
        }
    }
}
