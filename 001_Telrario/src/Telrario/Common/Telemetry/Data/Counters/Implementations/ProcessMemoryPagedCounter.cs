using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Telemetry.Data.Counters.Implementations
{
    public class ProcessMemoryPagedCounter : BaseMetricCounter
    {
        /// <summary>
        /// The process handle is fetched once on first use and shared by every instance of this
        /// counter.
        /// </summary>
        private static readonly Lazy<Process> CurrentProcess = new Lazy<Process>(Process.GetCurrentProcess);

        public override string Name => "Process.Memory.Paged.Bytes";

        public override Task<MetricResult> GetCurrentValue(CancellationToken cancellationToken = default)
        {
            // Refreshes the shared process object, whose values are otherwise cached from the first
            // read, and completes synchronously; the cancellation token is not checked.
            CurrentProcess.Value.Refresh();
            return Task.FromResult(MetricResult.Success(CurrentProcess.Value.PagedMemorySize64));
        }

        public override Task<MetricResult> GetMaximumValue(CancellationToken cancellationToken = default)
        {
            CurrentProcess.Value.Refresh();
            return Task.FromResult(MetricResult.Success(CurrentProcess.Value.PeakPagedMemorySize64));
        }
    }
}
