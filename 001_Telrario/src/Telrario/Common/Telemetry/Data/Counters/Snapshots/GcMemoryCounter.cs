using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Telemetry.Data.Counters.Snapshots
{
    /// <summary>
    /// Reads one of the runtime's ".NET CLR Memory" performance counters for this process; the
    /// maximum is the largest value read so far. Without the category or this process's instance
    /// the read fails.
    /// </summary>
    public abstract class GcMemoryCounter : BaseMetricCounter
    {
        private const string Category = ".NET CLR Memory";

        private static readonly Lazy<Process> CurrentProcess = new Lazy<Process>(Process.GetCurrentProcess);

        private readonly string _counterName;
        private readonly object _lock = new object();
        private long _maximum = -1;

        protected GcMemoryCounter(string counterName)
        {
            _counterName = counterName;
        }

        public override Task<MetricResult> GetCurrentValue(CancellationToken cancellationToken = default)
        {
            try
            {
                var instance = FindInstance();
                if (instance == null)
                {
                    return Task.FromResult(MetricResult.Failure());
                }

                using (var counter = new PerformanceCounter(Category, _counterName, instance, true))
                {
                    var value = counter.RawValue;
                    lock (_lock)
                    {
                        _maximum = Math.Max(_maximum, value);
                    }

                    return Task.FromResult(MetricResult.Success(value));
                }
            }
            catch (Exception)
            {
                return Task.FromResult(MetricResult.Failure());
            }
        }

        public override Task<MetricResult> GetMaximumValue(CancellationToken cancellationToken = default)
        {
            lock (_lock)
            {
                return Task.FromResult(_maximum >= 0 ? MetricResult.Success(_maximum) : MetricResult.Failure());
            }
        }

        /// <summary>
        /// .NET Framework names the instance after the process (e.g. w3wp#1) and gives its id in the
        /// "Process ID" counter; Mono names it "&lt;pid&gt;/mono".
        /// </summary>
        private static string FindInstance()
        {
            var id = CurrentProcess.Value.Id;
            var names = new PerformanceCounterCategory(Category).GetInstanceNames();
            return names.FirstOrDefault(name => name == id + "/mono") ??
                   names.FirstOrDefault(name => ReadProcessId(name) == id);
        }

        private static long ReadProcessId(string instance)
        {
            using (var counter = new PerformanceCounter(Category, "Process ID", instance, true))
            {
                return counter.RawValue;
            }
        }
    }
}
