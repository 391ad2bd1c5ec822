/*
 * Plain holder for one logical disk's name, free space and total size, filled through the
 * constructor or the settable properties.
 */
namespace Telrario.AgentServices.SystemMetrics
{
    public class LogicalDiskInfo : ILogicalDiskInfo
    {
        public string Name { get; set; }
        public long FreeSpace { get; set; }
        public long TotalSize { get; set; }

        public LogicalDiskInfo(string name, long freeSpace, long totalSize)
        {
            Name = name;
            FreeSpace = freeSpace;
            TotalSize = totalSize;
        }
    }
}
