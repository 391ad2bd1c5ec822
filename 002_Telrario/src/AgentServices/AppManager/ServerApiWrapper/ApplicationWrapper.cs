/*
 * Maps an IIS Application onto IApplication, wrapping its virtual directories too.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Web.Administration;

namespace Telrario.AgentServices.AppManager.ServerApiWrapper
{
    public class ApplicationWrapper : IApplication
    {
        private readonly Application _application;

        public ApplicationWrapper(Application application)
        {
            _application = application;
        }

        public string ApplicationPoolName => _application.ApplicationPoolName;

        public string Path => _application.Path;

        /// <summary>
        /// Builds a new list of new wrappers on each read, so changing the returned list does not
        /// touch IIS's collection.
        /// </summary>
        public List<IVirtualDirectory> VirtualDirectories => _application.VirtualDirectories.Select(dir => (IVirtualDirectory)new VirtualDirectoryWrapper(dir)).ToList();
    }
}
