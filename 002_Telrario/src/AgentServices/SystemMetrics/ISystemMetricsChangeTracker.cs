namespace Telrario.AgentServices.SystemMetrics
{
    public interface ISystemMetricsChangeTracker
    {
        bool ShouldLogVirtualMemoryUsageChange(bool thresholdReached);
        bool ShouldLogPhysicalMemoryUsageChange(bool thresholdReached);
        bool ShouldLogLogicalDiskSpaceUsageChange(string drive, bool thresholdReached);
    }
}
