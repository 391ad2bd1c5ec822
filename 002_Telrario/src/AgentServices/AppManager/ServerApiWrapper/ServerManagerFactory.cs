using Microsoft.Web.Administration;

namespace Telrario.AgentServices.AppManager.ServerApiWrapper
{
    public class ServerManagerFactory : IServerManagerFactory
    {
        /// <summary>
        /// Reads the same applicationHost.config that FileBasedAppListWatcher watches.
        /// </summary>
        public IServerManager Create()
        {
            return new ServerManagerWrapper(new ServerManager(FileBasedAppListWatcher.IisConfigFile));
        }
    }
}
