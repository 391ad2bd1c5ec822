/*
 * Background job that runs every ten minutes, reads the current metric counters and warns when the
 * runtime's committed GC memory passes 3 GB. If the counter set is empty, it tells its job context
 * to suppress further execution instead of checking again.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Logs;
using Telrario.Common.Processing;
using Telrario.Common.Telemetry;
using Telrario.Common.Telemetry.Data.Counters;
using Telrario.Common.Telemetry.Data.Counters.Snapshots;
using NLog;

namespace Telrario.AgentServices.Jobs
{
    public class MemoryLeakDetectionJob : IBackgroundJob
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("MemoryLeakDetectionJob");
        private readonly IMetricCounterCollection _counterCollection;

        /// <summary>
        /// The host reads this to decide how often Process runs; a shorter interval only means more
        /// frequent checks and warnings.
        /// </summary>
        public TimeSpan Interval { get; } = TimeSpan.FromMinutes(10);
        public string Name => "MemoryLeakDetectionJob";

        public MemoryLeakDetectionJob(IMetricCounterCollection counterCollection)
        {
            _counterCollection = counterCollection;
        }

        public async Task Process(CancellationToken cancellationToken, BackgroundJobContext jobContext)
        {
            var counters = await _counterCollection.GetCounters(cancellationToken);

            // With no counters at all there is nothing to inspect on any later run, so the job
            // logs at debug level and stops itself instead of failing each interval.
            if (!counters.Any())
            {
                Logger.Debug(() => $"Failed to introspect for runtime information, the counters do not exist.");
                jobContext.SuppressFurtherExecution();
                return;
            }

            // If this counter is missing, the job skips the check and logs nothing.
            if (counters.TryGetValue("Service.Gc.Committed.Bytes.Current", out decimal committedBytes))
            {
                // Converts bytes to megabytes in decimal, e.g. 5,242,880 bytes gives 5 MB, well
                // under the 3 GB (3,072 MB) limit.
                var committedMb = committedBytes / (1024 * 1024);

                // The test is strictly greater than, so exactly 3,072 MB does not warn; 3,100 MB
                // would, and the logged value is rounded to two decimals.
                if (committedMb > 3 * 1024)
                {
                    Logger.Warn(() => $"The runtime reports that {Math.Round(committedMb, 2)}MB of memory has been committed to. " +
                                      "This is greater than expected and could suggest a problem with the service. " +
                                      "If this warning continues, please contact Fabrikam support.");
                }
            }
        }
    }
}
