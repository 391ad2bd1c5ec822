using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Telemetry.Data.Counters.Implementations
{
    public class ProcessMemoryPagedCounter : BaseMetricCounter
    {
        /// <summary>
        /// The process handle is fetched once and shared. Each read refreshes that object first,
        /// since it caches the values of its first read.
        /// </summary>
        private static readonly Lazy<System.Diagnostics.Process> CurrentProcess = new(System.Diagnostics.Process.GetCurrentProcess);

        public override string Name => "Process.Memory.Paged.Bytes";

        public override Task<MetricResult> GetCurrentValue(CancellationToken cancellationToken = default)
        {
            // Current pageable memory in bytes; the maximum value reports the peak the process has
            // reached.
            CurrentProcess.Value.Refresh();
            var value = CurrentProcess.Value.PagedMemorySize64;
            return Task.FromResult(MetricResult.Success(value));
        }

        public override Task<MetricResult> GetMaximumValue(CancellationToken cancellationToken = default)
        {
            CurrentProcess.Value.Refresh();
            var value = CurrentProcess.Value.PeakPagedMemorySize64;
            return Task.FromResult(MetricResult.Success(value));
        }
    }
}
