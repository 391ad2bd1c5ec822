using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Telemetry.Data.Counters.Implementations
{
    public class ProcessMemoryPhysicalCounter : BaseMetricCounter
    {
        /// <summary>
        /// The process handle is fetched once and reused for every read; each read refreshes it
        /// first, since it caches the values of its first read.
        /// </summary>
        private static readonly Lazy<System.Diagnostics.Process> CurrentProcess = new(System.Diagnostics.Process.GetCurrentProcess);

        public override string Name => "Process.Memory.Physical.Bytes";

        public override Task<MetricResult> GetCurrentValue(CancellationToken cancellationToken = default)
        {
            // Physical memory is reported as the working set in bytes; the maximum value gives its
            // peak.
            CurrentProcess.Value.Refresh();
            var value = CurrentProcess.Value.WorkingSet64;
            return Task.FromResult(MetricResult.Success(value));
        }

        public override Task<MetricResult> GetMaximumValue(CancellationToken cancellationToken = default)
        {
            CurrentProcess.Value.Refresh();
            var value = CurrentProcess.Value.PeakWorkingSet64;
            return Task.FromResult(MetricResult.Success(value));
        }
    }
}
