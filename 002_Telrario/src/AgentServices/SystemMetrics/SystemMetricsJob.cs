/*
 * Checks free virtual memory, free physical memory and free space on the drives that hold the
 * agent's directories, and logs warnings as a recurring background job. Process runs the three
 * checks in a fixed order. Each check reads values from the metrics provider and asks the
 * evaluator whether its threshold is reached. It then asks the change tracker whether to log, so
 * whether a warning appears depends on the tracker's answer, not on the raw threshold result
 * alone. A WMI ManagementException from any step ends the run and tells the job context to stop
 * scheduling this job.
 */
using Telrario.Common.Logs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Processing;
using Telrario.Common.Utilities;
using NLog;

namespace Telrario.AgentServices.SystemMetrics
{
    public class SystemMetricsJob : IBackgroundJob
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("SystemMetricsJob");
        private readonly ITelrarioDirectoryProvider _directoryProvider;
        private readonly ISystemMetricsProvider _metricsProvider;
        private readonly ISystemMetricsEvaluator _evaluator;
        private readonly ISystemMetricsChangeTracker _changeTracker;

        // System limits for memory usage measurements
        private const long Kilobyte = 1024;
        private const long Megabyte = 1048576;
        private const long Gigabyte = 1073741824;
        /// <summary>
        /// Memory thresholds are held in bytes and divided by Kilobyte when passed to the
        /// evaluator, which is given kilobytes: 1 GB becomes 1,048,576 KB and 250 MB (262,144,000
        /// bytes) becomes 256,000 KB.
        /// </summary>
        private const long AbsoluteFreeVirtualMemoryBytesThreshold = Gigabyte;
        private const double PercentFreeVirtualMemoryThreshold = 0.10;
        private const long AbsoluteFreePhysicalMemoryBytesThreshold = Megabyte * 250;
        private const double PercentFreePhysicalMemorySizeThreshold = 0.10;
        /// <summary>
        /// The disk threshold is passed unconverted because drive free space and total size are
        /// reported and logged in bytes.
        /// </summary>
        private const long AbsoluteFreeDiskSpaceBytesThreshold = 5368709120; // 5GB
        private const double PercentFreeDiskSpaceThreshold = 0.05;

        /// <summary>
        /// The job context reads this to run the job every five minutes.
        /// </summary>
        public TimeSpan Interval => TimeSpan.FromMinutes(5);

        public string Name => "SystemMetricsJob";

        public SystemMetricsJob(ITelrarioDirectoryProvider directoryProvider, ISystemMetricsProvider metricsProvider, ISystemMetricsEvaluator evaluator, ISystemMetricsChangeTracker changeTracker)
        {
            _directoryProvider = directoryProvider;
            _metricsProvider = metricsProvider;
            _evaluator = evaluator;
            _changeTracker = changeTracker;
        }

        /// <summary>
        /// The checks run in sequence, so a ManagementException in the virtual memory check skips
        /// the physical memory and disk checks for that run; any other exception type is not caught
        /// here.
        /// </summary>
        public async Task Process(CancellationToken cancellationToken, BackgroundJobContext jobContext)
        {
            try
            {
                await CheckVirtualMemoryUsage();
                await CheckPhysicalMemoryUsage();

                var drives = await _metricsProvider.GetDiskInfo(cancellationToken);
                CheckLogicalDiskSpaceUsage(drives);
            }
            catch (ManagementException e)
            {
                Logger.Warn($"An error occurred during a WMI query. Suppressing further introspection. {e}");
                // After this call the job is not run again, so no later checks or warnings occur.
                jobContext.SuppressFurtherExecution();
            }
        }

        private async Task CheckVirtualMemoryUsage()
        {
            var freeVirtualMemoryKb = await _metricsProvider.GetFreeVirtualMemoryKb();
            var totalVirtualMemoryKb = await _metricsProvider.GetTotalVirtualMemoryKb();

            var reachedThreshold = _evaluator.HasVirtualMemoryUsageReachedThreshold(
                freeVirtualMemoryKb, totalVirtualMemoryKb, AbsoluteFreeVirtualMemoryBytesThreshold / Kilobyte, PercentFreeVirtualMemoryThreshold);

            // The tracker receives the evaluator's result and decides whether the state warrants a
            // log entry; returning early here leaves nothing logged for this run.
            if (!_changeTracker.ShouldLogVirtualMemoryUsageChange(reachedThreshold))
            {
                return;
            }

            // The divisor is cast to double so the result keeps fractions, e.g. 524,288 KB free of
            // 4,194,304 KB gives 12.50%.
            var percentFreeVirtualMemory = (100 * freeVirtualMemoryKb) / (double)totalVirtualMemoryKb;
            Logger.Warn($"Only {freeVirtualMemoryKb} kilobytes ({percentFreeVirtualMemory:0.00}%) of virtual memory are free.");
        }

        private async Task CheckPhysicalMemoryUsage()
        {
            var freePhysicalMemoryKb = await _metricsProvider.GetFreePhysicalMemoryKb();
            var totalPhysicalMemoryKb = await _metricsProvider.GetTotalPhysicalMemoryKb();
            var reachedThreshold = _evaluator.HasPhysicalMemoryUsageReachedThreshold(freePhysicalMemoryKb, totalPhysicalMemoryKb,
                AbsoluteFreePhysicalMemoryBytesThreshold / Kilobyte, PercentFreePhysicalMemorySizeThreshold);

            if (!_changeTracker.ShouldLogPhysicalMemoryUsageChange(reachedThreshold))
            {
                return;
            }
            var percentFreePhysicalMemory = (100 * freePhysicalMemoryKb) / (double)totalPhysicalMemoryKb;
            Logger.Warn($"Only {freePhysicalMemoryKb} kilobytes ({percentFreePhysicalMemory:0.00}%) of physical memory are free.");
        }

        private void CheckLogicalDiskSpaceUsage(IReadOnlyList<ILogicalDiskInfo> drives)
        {
            // Only drives that host one of the agent's directories are checked. A root with no
            // entry of the same name (ignoring case) in the provider's list is skipped without a
            // warning.
            var logicalDrives = GetUsedLogicalDrives(_directoryProvider);
            foreach (var logicalDrive in logicalDrives)
            {
                var disk = drives.FirstOrDefault(drive => string.Equals(logicalDrive, drive.Name, StringComparison.OrdinalIgnoreCase));

                if (disk == null)
                {
                    continue;
                }

                var reachedThreshold = _evaluator.HasDriveFreeSpaceReachedThreshold(disk.FreeSpace, disk.TotalSize,
                    AbsoluteFreeDiskSpaceBytesThreshold,
                    PercentFreeDiskSpaceThreshold);

                // The tracker is keyed by drive name, so each drive's logging state is kept
                // separately.
                if (!_changeTracker.ShouldLogLogicalDiskSpaceUsageChange(disk.Name, reachedThreshold))
                {
                    continue;
                }

                // Starting with 100.0 forces floating-point division, e.g. 10,737,418,240 free of
                // 107,374,182,400 bytes gives 10.00%.
                var percentFree = 100.0 * disk.FreeSpace / disk.TotalSize;
                Logger.Warn($"Drive {disk.Name} has {disk.FreeSpace} bytes ({percentFree:0.00}%) free.");
            }
        }

        /// <summary>
        /// Returns the path roots of the five configured directories in first-seen order, with
        /// duplicates removed by exact string match, so directories sharing a drive yield one
        /// entry.
        /// </summary>
        private static string[] GetUsedLogicalDrives(ITelrarioDirectoryProvider directoryProvider)
        {
            var usedLogicalDrives = new List<string>();
            foreach (var path in new[] {
                Path.GetPathRoot(directoryProvider.AutoUpdateInstallerDirectory),
                Path.GetPathRoot(directoryProvider.DataDirectory),
                Path.GetPathRoot(directoryProvider.InstallDirectorySensors),
                Path.GetPathRoot(directoryProvider.InstallDirectoryService),
                Path.GetPathRoot(directoryProvider.LogDirectory),
            })
            {
                if (usedLogicalDrives.Contains(path)) continue;
                usedLogicalDrives.Add(path);
            }

            return usedLogicalDrives.ToArray();
        }
    }
}
