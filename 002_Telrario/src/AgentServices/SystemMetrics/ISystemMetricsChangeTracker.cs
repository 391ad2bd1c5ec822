namespace Telrario.AgentServices.SystemMetrics
{
    /// <summary>
    /// Tells whether a threshold crossing is new, so each one is logged once.
    /// </summary>
    public interface ISystemMetricsChangeTracker
    {
        bool ShouldLogVirtualMemoryUsageChange(bool thresholdReached);
        bool ShouldLogPhysicalMemoryUsageChange(bool thresholdReached);
        bool ShouldLogLogicalDiskSpaceUsageChange(string drive, bool thresholdReached);
    }
}
