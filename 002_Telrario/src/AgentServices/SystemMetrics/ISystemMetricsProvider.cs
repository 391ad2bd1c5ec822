using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.AgentServices.SystemMetrics
{
    public interface ISystemMetricsProvider
    {
        Task<long> GetTotalPhysicalMemoryKb(CancellationToken cancellationToken = default);
        Task<long> GetFreePhysicalMemoryKb(CancellationToken cancellationToken = default);
        Task<long> GetTotalVirtualMemoryKb(CancellationToken cancellationToken = default);
        Task<long> GetFreeVirtualMemoryKb(CancellationToken cancellationToken = default);
        Task<IReadOnlyList<ILogicalDiskInfo>> GetDiskInfo(CancellationToken cancellationToken = default);
    }
}
