/*
 * Works out once, at construction, whether full IIS and IIS Express are available on this machine
 * and stores the two answers as flags. The constructor runs both checks synchronously, so building
 * a HostInfo costs a registry lookup plus file and environment checks. Full IIS is decided by a
 * registry-backed detector. IIS Express counts only when it is both installed and has a per-user
 * config file.
 */
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using Telrario.RemoteServices;
using Telrario.RemoteServices.Wrappers;
using QuanoBex.Logs;

namespace QuanoBex.Model
{
    public class HostInfo
    {
        // IIS
        internal bool IISFullPresent { get; set; }

        // IIS Express
        internal bool IISExpressPresent { get; set; }

        // Constructor
        public HostInfo()
        {
            DetectIIS();
            DetectIISExpress();
        }

        /// <summary>
        /// Check if IIS is present
        /// </summary>
        private void DetectIIS()
        {
            // The runtime, registry and logging wrappers are built fresh on each call and go out
            // of scope once the flag is set.
            var runtimeUtil = new RuntimeUtil(new ProcessWrap(), new EnvironmentWrap());
            var registryWrap = new RegistryWrap(runtimeUtil, new EventLogger());
            var iisDetector = new IISDetector(registryWrap);

            IISFullPresent = iisDetector.IsIISPresent();
        }

        /// <summary>
        /// Check if IIS Express is present
        /// </summary>
        private void DetectIISExpress()
        {
            var fileWrap = new TrayFileWrap();
            var envWrap = new TrayEnvironmentWrap();
            var iisExpressDetector = new IISExpressDetector(fileWrap, envWrap);

            var isInstalled = iisExpressDetector.IsIISExpressInstalled();
            var userFileExists = iisExpressDetector.DoesUserIISExpressConfigFileExist();
            // Both conditions must hold, so an installation with no per-user config file is
            // reported as absent.
            IISExpressPresent = isInstalled && userFileExists;
        }
    }
}
