using System.Collections.Concurrent;
using Telrario.AgentServices.Model;

namespace Telrario.AgentServices
{
    /// <summary>
    /// The servers and app pools the service has found, shared by the start sequence and the
    /// pipe message handlers.
    /// </summary>
    public interface IServiceData
    {
        bool IsIISPresent { get; set; }
        ServerDefinition? IISFullServer { get; set; }
        ConcurrentDictionary<string, AppPoolInfo> AppPools { get; }
        void AddServer(string serverExePath, ServerDefinition server);
        ServerDefinition? GetServer(string serverExePath);
    }
}
