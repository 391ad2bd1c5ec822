/*
 * Periodically checks free virtual memory, free physical memory and free space on the drives that
 * hold the agent's directories, and logs a warning when a result should be reported. Process runs
 * the three checks in a fixed order. Each check reads raw figures from the metrics provider and
 * asks the evaluator whether the threshold is reached. It then asks the change tracker whether to
 * log, so whether a warning appears depends on the tracker's state and not only on the current
 * reading. A WMI failure in any step skips the checks after it and asks the job context to stop
 * running this job.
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
        /// <summary>
        /// Megabyte is 1024 * 1024 and Gigabyte is 1024^3. Memory thresholds in bytes are divided
        /// by Kilobyte before use, because the provider reports memory in kilobytes.
        /// </summary>
        private const long Megabyte = 1048576;
        private const long Gigabyte = 1073741824;
        private const long AbsoluteFreeVirtualMemoryBytesThreshold = Gigabyte;
        private const double PercentFreeVirtualMemoryThreshold = 0.10;
        /// <summary>
        /// 250 * 1,048,576 = 262,144,000 bytes, which reaches the evaluator as 256,000 KB.
        /// </summary>
        private const long AbsoluteFreePhysicalMemoryBytesThreshold = Megabyte * 250;
        private const double PercentFreePhysicalMemorySizeThreshold = 0.10;
        /// <summary>
        /// Disk thresholds stay in bytes, because the disk sizes from the provider are passed in
        /// bytes. This value equals 5 * Gigabyte.
        /// </summary>
        private const long AbsoluteFreeDiskSpaceBytesThreshold = 5368709120; // 5GB
        private const double PercentFreeDiskSpaceThreshold = 0.05;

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
        /// Only ManagementException is caught here; any other exception leaves Process. A failure
        /// in the virtual memory check also skips the physical memory and disk checks that follow.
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
                // After this call the job context is told not to run the job again, so a host
                // where WMI queries fail is not queried every interval.
                jobContext.SuppressFurtherExecution();
            }
        }

        private async Task CheckVirtualMemoryUsage()
        {
            var ktsFreeVirtualMemory = await _metricsProvider.GetFreeVirtualMemoryKb();
            var ktsVirtualMemory = await _metricsProvider.GetTotalVirtualMemoryKb();

            // The 1 GB absolute threshold becomes 1,048,576 KB, which puts it in the same units as
            // the two readings.
            var belowAbsoluteThreshold = _evaluator.HasVirtualMemoryUsageReachedThreshold(
                ktsFreeVirtualMemory, ktsVirtualMemory, AbsoluteFreeVirtualMemoryBytesThreshold / Kilobyte, PercentFreeVirtualMemoryThreshold);

            // The warning is written only when the tracker reports that one should be logged for
            // this result; otherwise the method ends without logging.
            if (!_changeTracker.ShouldLogVirtualMemoryUsageChange(belowAbsoluteThreshold))
            {
                return;
            }

            // The cast to double keeps the fraction. For example, 524,288 KB free of 8,388,608 KB
            // total gives 6.25%.
            var percentFreeVirtualMemory = (100 * ktsFreeVirtualMemory) / (double)ktsVirtualMemory;
            Logger.Warn($"Only {ktsFreeVirtualMemory} kilobytes ({percentFreeVirtualMemory:0.00}%) of virtual memory are free.");
        }

        private async Task CheckPhysicalMemoryUsage()
        {
            var ktsFreePhysicalMemorySize = await _metricsProvider.GetFreePhysicalMemoryKb();
            var ktsPhysicalMemorySize = await _metricsProvider.GetTotalPhysicalMemoryKb();
            var belowAbsoluteThreshold = _evaluator.HasPhysicalMemoryUsageReachedThreshold(ktsFreePhysicalMemorySize, ktsPhysicalMemorySize,
                AbsoluteFreePhysicalMemoryBytesThreshold / Kilobyte, PercentFreePhysicalMemorySizeThreshold);

            if (!_changeTracker.ShouldLogPhysicalMemoryUsageChange(belowAbsoluteThreshold))
            {
                return;
            }
            var percentFreePhysicalMemory = (100 * ktsFreePhysicalMemorySize) / (double)ktsPhysicalMemorySize;
            Logger.Warn($"Only {ktsFreePhysicalMemorySize} kilobytes ({percentFreePhysicalMemory:0.00}%) of physical memory are free.");
        }

        private void CheckLogicalDiskSpaceUsage(IReadOnlyList<ILogicalDiskInfo> drives)
        {
            // Only drives that hold the agent's directories are checked, not every drive the
            // provider returns.
            var logicalDrives = GetUsedLogicalDrives(_directoryProvider);
            foreach (var logicalDrive in logicalDrives)
            {
                // Roots are matched to drive names without regard to case. A root with no matching
                // drive entry produces no check and no log.
                var disk = drives.FirstOrDefault(j => string.Equals(logicalDrive, j.Name, StringComparison.OrdinalIgnoreCase));

                if (disk == null)
                {
                    continue;
                }

                var reachedThreshold = _evaluator.HasDriveFreeSpaceReachedThreshold(disk.FreeSpace, disk.TotalSize,
                    AbsoluteFreeDiskSpaceBytesThreshold,
                    PercentFreeDiskSpaceThreshold);

                // The disk name is passed to the tracker, so each drive's logging is decided
                // separately from the others.
                if (!_changeTracker.ShouldLogLogicalDiskSpaceUsageChange(disk.Name, reachedThreshold))
                {
                    continue;
                }

                // Multiplying by 100.0 first makes the division floating-point, so a fractional
                // percentage of the byte counts is kept.
                var percentFree = 100.0 * disk.FreeSpace / disk.TotalSize;
                Logger.Warn($"Drive {disk.Name} has {disk.FreeSpace} bytes ({percentFree:0.00}%) free.");
            }
        }

        private static string[] GetUsedLogicalDrives(ITelrarioDirectoryProvider directoryProvider)
        {
            var ltsUsedLogicalDrives = new List<string>();
            // GetPathRoot reduces each directory to its root. For example, C:\Program Files\Agent
            // becomes C:\.
            var rootPath = Path.GetPathRoot(directoryProvider.AutoUpdateInstallerDirectory);
            foreach (var path in new[] {
                rootPath,
                Path.GetPathRoot(directoryProvider.DataDirectory),
                Path.GetPathRoot(directoryProvider.InstallDirectorySensors),
                Path.GetPathRoot(directoryProvider.InstallDirectoryService),
                Path.GetPathRoot(directoryProvider.LogDirectory),
            })
            {
                // Repeated roots are added once, so directories on one drive give a single entry.
                // For example, C:\, C:\, D:\, C:\, C:\ becomes [C:\, D:\].
                if (ltsUsedLogicalDrives.Contains(path)) continue;
                ltsUsedLogicalDrives.Add(path);
            }

            return ltsUsedLogicalDrives.ToArray();
        }
    }
}
