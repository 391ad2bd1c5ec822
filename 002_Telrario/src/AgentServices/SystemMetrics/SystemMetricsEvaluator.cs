/*
 * Decides whether memory or drive free space has dropped low enough to count as a breach; virtual
 * and physical memory share one rule, and drives use the same arithmetic.
 */
namespace Telrario.AgentServices.SystemMetrics
{
    public class SystemMetricsEvaluator : ISystemMetricsEvaluator
    {
        public bool HasVirtualMemoryUsageReachedThreshold(long freeKb, long totalKb, long absoluteFreeKbThreshold, double percentFreeThreshold)
        {
            return HasMemoryReachedThreshold(freeKb, totalKb, absoluteFreeKbThreshold, percentFreeThreshold);
        }

        public bool HasPhysicalMemoryUsageReachedThreshold(long freeKb, long totalKb, long absoluteFreeKbThreshold, double percentFreeThreshold)
        {
            return HasMemoryReachedThreshold(freeKb, totalKb, absoluteFreeKbThreshold, percentFreeThreshold);
        }

        private static bool HasMemoryReachedThreshold(long freeKb, long totalKb, long absoluteFreeKbThreshold, double percentFreeThreshold)
        {
            // Zero or negative readings count as not reached, which also keeps the division below
            // from using a zero total.
            if (freeKb <= 0) return false;
            if (totalKb <= 0) return false;

            // The free share is a fraction, not a percent, and both limits must be crossed: 500
            // free of 10000 gives 0.05, so thresholds of 0.1 and 1000 give true.
            var freeKbPercent = (double)freeKb / totalKb;
            return freeKbPercent < percentFreeThreshold && freeKb < absoluteFreeKbThreshold;
        }

        public bool HasDriveFreeSpaceReachedThreshold(long freeBytes, long totalBytes, long absoluteFreeBytesThreshold, double percentFreeThreshold)
        {
            if (freeBytes <= 0) return false;
            if (totalBytes <= 0) return false;

            double freeDiskPercent = (double)freeBytes / totalBytes;
            return freeDiskPercent < percentFreeThreshold && freeBytes < absoluteFreeBytesThreshold;
        }
    }
}
