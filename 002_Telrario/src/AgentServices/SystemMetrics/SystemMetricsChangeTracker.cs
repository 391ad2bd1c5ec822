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
            // Result alternates while the threshold stays reached: true, false, true, ... It goes
            // false as soon as the threshold is no longer reached.
            _loggedVirtualMemoryUsageThresholdReached = thresholdReached && !_loggedVirtualMemoryUsageThresholdReached;
            return _loggedVirtualMemoryUsageThresholdReached;
        }

        public bool ShouldLogPhysicalMemoryUsageChange(bool thresholdReached)
        {
            _loggedPhysicalMemoryUsageThresholdReached = thresholdReached && !_loggedPhysicalMemoryUsageThresholdReached;
            return _loggedPhysicalMemoryUsageThresholdReached;
        }

        public bool ShouldLogLogicalDiskSpaceUsageChange(string drive, bool thresholdReached)
        {
            // An unseen drive starts as not logged, so its first breach returns true.
            _loggedDriveSpaceUsageThresholdReached.TryGetValue(drive, out var loggedDriveSpaceUsage);
            loggedDriveSpaceUsage = thresholdReached && !loggedDriveSpaceUsage;
            // Each drive keeps its own flag, with the same alternating result as the memory
            // checks.
            _loggedDriveSpaceUsageThresholdReached[drive] = loggedDriveSpaceUsage;
            return loggedDriveSpaceUsage;
        }
    }
}
