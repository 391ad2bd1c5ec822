using System.Collections.Generic;
using System.Linq;
using Microsoft.Web.Administration;

namespace Telrario.AgentServices.AppManager.ServerApiWrapper
{
    public class ServerManagerWrapper : IServerManager
    {
        private readonly ServerManager _serverManager;

        public ServerManagerWrapper(ServerManager serverManager)
        {
            _serverManager = serverManager;
        }

        public IEnumerable<IApplicationPool> ApplicationPools => _serverManager.ApplicationPools.Select(pool => new ApplicationPoolWrapper(pool));

        public IEnumerable<ISite> Sites => _serverManager.Sites.Select(site => new SiteWrapper(site));

        public void Dispose()
        {
            _serverManager.Dispose();
        }
    }
}
