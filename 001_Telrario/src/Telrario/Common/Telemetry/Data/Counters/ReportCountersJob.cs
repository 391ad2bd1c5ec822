using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Logs;
using Telrario.Common.Processing;
using NLog;

namespace Telrario.Common.Telemetry.Data.Counters
{
    /// <summary>
    /// In order to measure the amount of memory that the .NET runtime is taking, we will periodically
    /// (every 3h) read the .NET counters from the runtime, and output the amount the runtime is reporting. We
    /// could get it at a more granual level (based on GC change), but for now, we will stay at every 3 hours.
    /// </summary>
    public class ReportCountersJob : IBackgroundJob
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(ReportCountersJob));

        /// <summary>
        /// Bytes per megabyte (1024 * 1024). It is a decimal so the division and the two-place
        /// rounding stay in decimal. For example, 52428800 bytes is logged as 50MB.
        /// </summary>
        private const decimal ONE_MB = 1048576;

        private readonly IMetricCounterCollection _counterCollection;

        public ReportCountersJob(IMetricCounterCollection counterCollection)
        {
            _counterCollection = counterCollection;
        }

        /// <inheritdoc />
        public TimeSpan Interval { get; } = TimeSpan.FromHours(3);

        /// <inheritdoc />
        public string Name { get; } = nameof(ReportCountersJob);

        /// <inheritdoc />
        public async Task Process(CancellationToken cancellationToken, BackgroundJobContext jobContext)
        {
            var counters = await _counterCollection.GetCounters(cancellationToken);
            // An empty counter set means nothing can be read. Rather than retrying every 3 hours,
            // the job asks its context to suppress further execution.
            if (!counters.Any())
            {
                Logger.Debug(() => "Failed to introspect for runtime information, the counters do not exist.");
                jobContext.SuppressFurtherExecution();
                return;
            }

            // All four GC values must be present. If any one is missing, the whole memory line is
            // skipped.
            if (counters.TryGetValue("Service.Gc.Committed.Bytes.Current", out var currentCommitted) &&
                counters.TryGetValue("Service.Gc.Reserved.Bytes.Current", out var currentReserved) &&
                counters.TryGetValue("Service.Gc.Committed.Bytes.Maximum", out var maximumCommitted) &&
                counters.TryGetValue("Service.Gc.Reserved.Bytes.Maximum", out var maximumReserved))
            {
                Logger.Info(
                    () =>
                        "Self-introspection .NET runtime report: " +
                        $"{Math.Round(currentCommitted / ONE_MB, 2)}MB of memory is committed of " +
                        $"{Math.Round(currentReserved / ONE_MB, 2)}MB reserved " +
                        $"(peak: committed {Math.Round(maximumCommitted / ONE_MB, 2)}MB of " +
                        $"{Math.Round(maximumReserved / ONE_MB, 2)}MB reserved).");
            }

            // Uptime is checked on its own, so it is still logged when the GC counters are absent.
            if (counters.TryGetValue("Process.Uptime.Seconds.Current", out var uptime))
            {
                Logger.Info(
                    () =>
                        "Self-introspection cpu report: " +
                        $"Process uptime: {Math.Round(uptime)}s).");
            }
        }
    }
}
