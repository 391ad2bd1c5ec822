using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Telemetry.Data.Counters.Implementations
{
    public class ProcessMemoryPhysicalCounter : BaseMetricCounter
    {
        /// <summary>
        /// The handle is created once and reused by every instance of this counter.
        /// </summary>
        private static readonly Lazy<Process> CurrentProcess = new Lazy<Process>(Process.GetCurrentProcess);

        public override string Name => "Process.Memory.Physical.Bytes";

        public override Task<MetricResult> GetCurrentValue(CancellationToken cancellationToken = default)
        {
            // Working set serves as the physical memory figure; the maximum comes from the peak
            // working set. The shared process object is refreshed first, as it caches its values.
            CurrentProcess.Value.Refresh();
            return Task.FromResult(MetricResult.Success(CurrentProcess.Value.WorkingSet64));
        }

        public override Task<MetricResult> GetMaximumValue(CancellationToken cancellationToken = default)
        {
            CurrentProcess.Value.Refresh();
            return Task.FromResult(MetricResult.Success(CurrentProcess.Value.PeakWorkingSet64));
        }
    }
}
