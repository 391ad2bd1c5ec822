namespace Telrario.AgentServices.SystemMetrics
{
    public interface ILogicalDiskInfo
    {
        string Name { get; }
        long FreeSpace { get; }
        long TotalSize { get; }
    }
}
