/*
 * Installs and removes a profiler through a single installer created at construction. A one-slot
 * semaphore makes install and uninstall calls run one at a time. Deploying installs only when full
 * IIS is present; on a setup failure it logs, uninstalls and rethrows. Removing reports profiling
 * as still enabled only when the uninstall fails.
 */
namespace Telrario.AgentServices.SensorEngine.SensorSetup
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Telrario.AgentServices.Model;
    using Telrario.AgentServices.SensorEngine.SensorSetup.Installing;

    #region

    using static Telrario.Common.Logs.Logging;

    #endregion

    public class AgentSetupManager : IAgentSetupManager
    {
        /// <summary>
        ///     The _semaphore.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public AgentSetupManager(IProfilerInstallerFactory profilerInstallerFactory)
        {
            // The installer is created once here and reused by every deploy and remove call.
            this._profilerInstaller = profilerInstallerFactory.Create();
        }

        private readonly IProfilerInstaller _profilerInstaller;

        /// <summary>
        ///     The deploy sensors to system.
        /// </summary>
        public async Task<SensorStatus> DeploySensorsToSystem(Platform platform)
        {
            SensorStatus sensorStatus = new SensorStatus();
            // With only IIS Express present, the semaphore is taken but nothing is installed; with
            // neither present, the new status is returned untouched.
            if (platform.IISFullPresent || platform.IsIISExpressInstalled)
            {
                await _semaphore.WaitAsync();
                try
                {
                    if (!platform.IISFullPresent || sensorStatus.ProfilingEnabledForFullIis)
                    {
                        return sensorStatus;
                    }

                    sensorStatus.ProfilingEnabledForFullIis = await _profilerInstaller.Install();
                }
                catch (ProfilerSetupException pse)
                {
                    GlobalLogger.Error(() => $"Error while deploying sensors.  Agent will not be deployed. Error: {pse}");
                    GlobalLogger.Error(() => "Attempting to clean up IIS before restart.");
                    // The uninstall runs while the semaphore is still held, so no other call
                    // interleaves before the exception is rethrown.
                    await this._profilerInstaller.Uninstall();
                    throw;
                }
                finally
                {
                    _semaphore.Release();
                }
            }

            return sensorStatus;
        }


        public async Task<SensorStatus> RemoveSensors(SensorStatus sensorStatus)
        {
            await this._semaphore.WaitAsync();
            try
            {
                var successful = await this._profilerInstaller.Uninstall();
                // A successful uninstall marks profiling disabled; a failed one leaves it reported
                // as enabled.
                sensorStatus.ProfilingEnabledForFullIis = !successful;
            }
            finally
            {
                this._semaphore.Release();
            }

            return sensorStatus;
        }
    }
}
