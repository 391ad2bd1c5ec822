using Microsoft.Web.Administration;

namespace Telrario.AgentServices.AppManager.ServerApiWrapper
{
    public class VirtualDirectoryWrapper : IVirtualDirectory
    {
        private readonly VirtualDirectory _virtualDirectory;

        public VirtualDirectoryWrapper(VirtualDirectory virtualDirectory)
        {
            _virtualDirectory = virtualDirectory;
        }

        public string PhysicalPath => _virtualDirectory.PhysicalPath;
    }
}
