using System.Collections.Generic;

namespace Telrario.AgentServices.SystemMetrics
{
    /// <summary>
    /// Turns threshold checks into log decisions so a breach is not logged on every sample.
    /// </summary>
    public class SystemMetricsChangeTracker : ISystemMetricsChangeTracker
    {
        private bool _loggedVirtualMemoryUsageThresholdReached;
        private bool _loggedPhysicalMemoryUsageThresholdReached;
        private Dictionary<string, bool> _loggedDriveSpaceUsageThresholdReached = new Dictionary<string, bool>();

        public bool ShouldLogVirtualMemoryUsageChange(bool thresholdReached)
        {
            // True only on the run where the threshold becomes reached; while it stays reached the
            // result is false, and once it is no longer reached the next breach is logged again.
            var shouldLog = thresholdReached && !_loggedVirtualMemoryUsageThresholdReached;
            _loggedVirtualMemoryUsageThresholdReached = thresholdReached;
            return shouldLog;
        }

        public bool ShouldLogPhysicalMemoryUsageChange(bool thresholdReached)
        {
            var shouldLog = thresholdReached && !_loggedPhysicalMemoryUsageThresholdReached;
            _loggedPhysicalMemoryUsageThresholdReached = thresholdReached;
            return shouldLog;
        }

        public bool ShouldLogLogicalDiskSpaceUsageChange(string drive, bool thresholdReached)
        {
            // An unseen drive starts as not logged, so its first breach returns true.
            _loggedDriveSpaceUsageThresholdReached.TryGetValue(drive, out var loggedDriveSpaceUsage);
            var shouldLog = thresholdReached && !loggedDriveSpaceUsage;
            // Each drive keeps its own flag, logged on a change as the memory checks are.
            _loggedDriveSpaceUsageThresholdReached[drive] = thresholdReached;
            return shouldLog;
        }
    }
}
