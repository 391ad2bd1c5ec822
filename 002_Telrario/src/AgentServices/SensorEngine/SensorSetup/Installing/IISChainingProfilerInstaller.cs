/*
 * Sets up profiler chaining for IIS by writing a set of environment variables for IIS and
 * installing native modules. The 32-bit module is always installed, and the 64-bit one only on a
 * 64-bit OS. Uninstall rebuilds the same variable set from the same directories and flags, and
 * removes it and the modules. The base class restarts IIS around both steps. Configuration flags
 * are read once at construction, so changing them requires a new instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telrario.AgentServices.SensorEngine.SensorSetup.Installing.Clients;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using Telrario.Common.Utilities;

#nullable enable

namespace Telrario.AgentServices.SensorEngine.SensorSetup.Installing
{
    /// <summary>
    /// Installs and uninstalls profiler for Legacy-.NET Processes under IIS
    /// </summary>
    public class IISChainingProfilerInstaller : IISBaseProfilerInstaller
    {
        private readonly IRuntimeUtil _runtimeUtil;
        private readonly IIISEnvironmentHelper _iisEnvironmentHelper;
        private readonly INativeModuleClient _nativeModuleClient;
        private readonly string _installDirectory;
        private readonly string _dataDirectory;
        /// <summary>
        /// Read only to log a warning, since it does not alter the environment under chaining.
        /// </summary>
        private readonly bool _setupWithProfilerPaths;
        /// <summary>
        /// When true, adds an extra variable to the profiler environment.
        /// </summary>
        private readonly bool _enableBinderWorkaround;

        public IISChainingProfilerInstaller(ITelrarioDirectoryProvider directoryProvider, IIISClient iisClient,
                                            IRuntimeUtil runtimeUtil, IIISEnvironmentHelper iisEnvironmentHelper,
                                            INativeModuleClient nativeModuleClient, Telrario.Common.Configurations.IConfiguration configuration)
            : base(iisClient)
        {
            _runtimeUtil         = runtimeUtil;
            _iisEnvironmentHelper = iisEnvironmentHelper;
            _nativeModuleClient   = nativeModuleClient;
            _installDirectory    = directoryProvider.InstallDirectoryService;
            _dataDirectory       = directoryProvider.DataDirectory;
            _setupWithProfilerPaths = configuration.GetBoolValue("agent.dotnet.setup_iis_with_profiler_paths");
            _enableBinderWorkaround = configuration.GetBoolValue("agent.dotnet.secret.try_binding_from_install_directory_workaround");
        }

        protected override async Task<bool> InstallCore(CancellationToken cancellationToken = default(CancellationToken))
        {
            Logging.GlobalLogger.Info("Starting Profiling-Chaining on IIS");
            // The directories come from the provider at construction, so the same values are used
            // on install and uninstall.
            var profilerEnvironment = CreateProfilerEnvironment(_installDirectory, _dataDirectory);
            _iisEnvironmentHelper.AddEnvironmentVariablesForIIS(profilerEnvironment);
            // The 32-bit module is installed on every OS; the 64-bit one is added only when the OS
            // is 64-bit.
            await _nativeModuleClient.Install32BitModule(cancellationToken);
            if (_runtimeUtil.X64BitOperatingSystem)
            {
                await _nativeModuleClient.Install64BitModule(cancellationToken);
            }
            // Failures from the helper or module client surface as exceptions rather than false.
            return true;
        }

        protected override async Task<bool> UninstallCore(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Rebuilding the dictionary instead of storing it means removal matches what was added
            // only if the flags and directories are unchanged.
            var profilerEnvironment = CreateProfilerEnvironment(_installDirectory, _dataDirectory);
            _iisEnvironmentHelper.RemoveEnvironmentVariablesForIIS(profilerEnvironment);
            await _nativeModuleClient.Uninstall32BitModule(cancellationToken);
            if (_runtimeUtil.X64BitOperatingSystem)
            {
                await _nativeModuleClient.Uninstall64BitModule(cancellationToken);
            }
            return true;
        }

        private Dictionary<string, string> CreateProfilerEnvironment(string installDirectory, string dataDirectory)
        {
            // Keys compare case-insensitively, so adding the same name twice with different casing
            // would throw.
            var profilerEnvironment = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            profilerEnvironment.Add("TELRARIO_DATA_DIRECTORY", dataDirectory);
            profilerEnvironment.Add("TELRARIO_INSTALL_DIRECTORY", installDirectory);
            // These three entries are always present; with the binder workaround on, the
            // dictionary holds four.
            profilerEnvironment.Add("TELRARIO_IIS_ONLY", "true");

            if (_setupWithProfilerPaths)
            {
                Logging.GlobalLogger.Warn("'agent.dotnet.setup_iis_with_profiler_paths' is enabled, but has no effect under chaining. The profiler must be COM registered when chaining is enabled.");
            }

            if (_enableBinderWorkaround)
            {
                Logging.GlobalLogger.Warn("'agent.dotnet.secret.try_binding_from_install_directory_workaround' is enabled. Undefined runtime behavior may occur.");
                // bool.TrueString gives the value "True", unlike the lowercase "true" used for the
                // IIS-only flag.
                profilerEnvironment.Add("TELRARIO_TRY_BINDING_FROM_INSTALL_DIRECTORY", bool.TrueString);
            }

            return profilerEnvironment;
        }
    }
}
