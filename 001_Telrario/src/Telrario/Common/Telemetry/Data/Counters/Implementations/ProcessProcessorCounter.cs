/*
 * Reports the processor time the current process has used, in milliseconds. The value is read from
 * a process object fetched once and shared by all instances.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Telemetry.Data.Counters.Implementations
{
    public class ProcessProcessorCounter : BaseMetricCounter
    {
        private static readonly Lazy<Process> CurrentProcess = new Lazy<Process>(Process.GetCurrentProcess);

        public override string Name => "Process.Processor.TotalTime.Milliseconds";

        public override Task<MetricResult> GetCurrentValue(CancellationToken cancellationToken = default)
        {
            // Completes synchronously; the cancellation token is not checked.
            return Task.FromResult(MetricResult.Success(CurrentProcess.Value.TotalProcessorTime.TotalMilliseconds));
        }
    }
}
