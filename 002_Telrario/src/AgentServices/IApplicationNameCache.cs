using System;

namespace Telrario.AgentServices
{
    public interface IApplicationNameCache
    {
        event EventHandler<ApplicationNameCacheUpdatedArg> ApplicationNameCacheUpdated;
        string GetName(string physicalPath);
        void SetName(string physicalPath, string name);
    }
}
