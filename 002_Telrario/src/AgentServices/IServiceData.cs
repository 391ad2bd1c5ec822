using System.Collections.Concurrent;
using Telrario.AgentServices.Model;

namespace Telrario.AgentServices
{
    public interface IServiceData
    {
        ServerDefinition? IISFullServer { get; set; }
        bool IsIISPresent { get; set; }
        ConcurrentDictionary<string, AppPoolInfo> AppPools { get; set; }
        void AddServer(string serverExePath, ServerDefinition server);
        ServerDefinition? GetServer(string serverExePath);
    }
}
