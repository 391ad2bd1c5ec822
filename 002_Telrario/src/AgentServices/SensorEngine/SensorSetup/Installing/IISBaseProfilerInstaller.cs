/*
 * Wraps a subclass's IIS profiler install or uninstall step in an IIS stop and start, so that
 * worker processes pick up the change. Install runs InstallCore first and restarts IIS afterwards.
 * Uninstall stops IIS before UninstallCore and starts it again afterwards. Install lets exceptions
 * escape, while Uninstall logs them and returns false.
 */
using System;
using System.Management;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Telrario.AgentServices.SensorEngine.SensorSetup.Installing.Clients;
using Telrario.Common.Logs;
using Telrario.Common.Utilities;

#nullable enable

namespace Telrario.AgentServices.SensorEngine.SensorSetup.Installing
{
    /// <summary>
    /// Installs and uninstalls profiler for Legacy-.NET Processes under IIS
    /// </summary>
    public abstract class IISBaseProfilerInstaller : IProfilerInstaller
    {
        private readonly IIISClient _iisClient;

        /// <summary>
        /// Subclass hook for the actual install work; its result becomes the result of Install.
        /// </summary>
        protected abstract Task<bool> InstallCore(CancellationToken cancellationToken = default(CancellationToken));
        protected abstract Task<bool> UninstallCore(CancellationToken cancellationToken = default(CancellationToken));

        protected IISBaseProfilerInstaller(IIISClient iisClient)
        {
            _iisClient = iisClient;
        }

        public async Task<bool> Install(CancellationToken cancellationToken = default(CancellationToken))
        {
            Logging.GlobalLogger.Debug("Enabling Telrario.NET Profiler via IIS Environment");
            try
            {
                return await InstallCore(cancellationToken);
            }
            finally
            {
                // Runs whether InstallCore succeeds, returns false or throws, so IIS is always
                // cycled; Start is reached only if Stop completes without throwing.
                await _iisClient.Stop(cancellationToken);
                await _iisClient.Start(cancellationToken);
            }
        }

        public async Task<bool> Uninstall(CancellationToken cancellationToken = default(CancellationToken))
        {
            Logging.GlobalLogger.Debug("Disabling Telrario.NET Profiler via IIS Environment");
            try
            {
                // Stopping first keeps IIS down while the subclass removes its settings and
                // modules.
                await _iisClient.Stop(cancellationToken);
                try
                {
                    return await UninstallCore(cancellationToken);
                }
                finally
                {
                    await _iisClient.Start(cancellationToken);
                }
            }
            catch (Exception e)
            {
                Logging.GlobalLogger.Error(e, "Error stopping IIS to disable profiling.");
                return false;
            }
        }
    }
}
