using System;
using System.Collections.Generic;

namespace Telrario.AgentServices.AppManager.ServerApiWrapper
{
    /// <summary>
    /// IIS's configured sites and application pools.
    /// </summary>
    public interface IServerManager : IDisposable
    {
        IEnumerable<IApplicationPool> ApplicationPools { get; }

        IEnumerable<ISite> Sites { get; }
    }
}
