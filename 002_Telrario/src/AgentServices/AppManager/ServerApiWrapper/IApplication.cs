using System.Collections.Generic;

namespace Telrario.AgentServices.AppManager.ServerApiWrapper
{
    public interface IApplication
    {
        string ApplicationPoolName { get; }

        /// <summary>
        /// The virtual path within the site, for example "/" or "/shop".
        /// </summary>
        string Path { get; }

        List<IVirtualDirectory> VirtualDirectories { get; }
    }
}
