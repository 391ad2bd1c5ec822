/*
 * Logs agent uptime as a daily background job: the first run reports that startup finished and
 * waits until the next local midnight, and each run then logs the time elapsed since construction.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using Telrario.Common.Processing;

namespace Telrario.Common.Jobs
{
    public class UptimeJob : IBackgroundJob
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("UptimeJob");

        private readonly DateTimeOffset _startupTime;
        /// <summary>
        /// Cleared on the first Process call so the startup message and the midnight wait happen
        /// only once.
        /// </summary>
        private bool _firstExecution = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="UptimeJob"/> class.
        /// </summary>
        public UptimeJob()
        {
            _startupTime = DateTimeOffset.Now;
        }

        /// <inheritdoc/>
        public TimeSpan Interval { get; } = TimeSpan.FromDays(1);

        /// <inheritdoc/>
        public string Name { get; } = "UptimeJob";

        /// <inheritdoc/>
        public async Task Process(CancellationToken cancellationToken, BackgroundJobContext jobContext)
        {
            var now = DateTimeOffset.Now;

            if (_firstExecution)
            {
                _firstExecution = false;

                Logger.Info(() => $"The agent has completed startup initialization.");
                await SynchronizeToMidnight(cancellationToken, now);
            }

            // Uses the time captured before any wait, so the first message reports uptime as of
            // when Process began.
            Logger.Info(() => GetMessage(now));
        }

        private string GetMessage(DateTimeOffset now)
        {
            var uptime = now - _startupTime;
            return $"Current uptime is '{uptime}'.";
        }

        private static async Task SynchronizeToMidnight(CancellationToken cancellationToken, DateTimeOffset now)
        {
            var midnight = DateTimeOffset.Now.Date.AddDays(1);
            // For example, a call at 22:30 local time waits 1:30.
            var timeToMidnight = midnight - now;

            Logger.Trace(() => $"Waiting '{timeToMidnight}' to sync with midnight of '{midnight}'.");
            // If the token is cancelled, the delay throws and the uptime line is skipped.
            await Task.Delay(timeToMidnight, cancellationToken);
        }
    }
}
