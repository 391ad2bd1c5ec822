namespace Telrario.AgentServices.SystemMetrics
{
    public interface ISystemMetricsEvaluator
    {
        bool HasVirtualMemoryUsageReachedThreshold(long freeKb, long totalKb, long absoluteFreeKbThreshold, double percentFreeThreshold);
        bool HasPhysicalMemoryUsageReachedThreshold(long freeKb, long totalKb, long absoluteFreeKbThreshold, double percentFreeThreshold);
        bool HasDriveFreeSpaceReachedThreshold(long freeBytes, long totalBytes, long absoluteFreeBytesThreshold, double percentFreeThreshold);
    }
}
