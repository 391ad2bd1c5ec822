/*
 * A background job that asks LogMaintenanceUtil, every five minutes, to delete the service's older
 * log files and keep the newest five. The work runs synchronously, and the job returns an already
 * completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrario.AgentServices.Logs;
using Telrario.Common.Logs;
using Telrario.Common.Processing;
using NLog;

namespace Telrario.AgentServices.Jobs
{
    public class ServiceLogCleanupJob : IBackgroundJob
    {
        /// <summary>
        /// Passed to DeleteOldLogs as the number of newest matching log files left in place on each
        /// run.
        /// </summary>
        private const int LogsToKeepCount = 5;

        private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(ServiceLogCleanupJob));

        private readonly LogMaintenanceUtil _logMaintenanceUtil;

        public string Name => nameof(ServiceLogCleanupJob);
        public TimeSpan Interval { get; } = TimeSpan.FromMinutes(5);

        public ServiceLogCleanupJob(LogMaintenanceUtil logMaintenanceUtil)
        {
            _logMaintenanceUtil = logMaintenanceUtil;
        }

        public Task Process(CancellationToken cancellationToken, BackgroundJobContext jobContext)
        {
            Logger.Debug(() => $"Performing cleanup of service managed log files. Keeping a minimum of {LogsToKeepCount} logs for context.");

            _logMaintenanceUtil.DeleteOldLogs(LogsToKeepCount);

            return Task.CompletedTask;
        }
    }
}
