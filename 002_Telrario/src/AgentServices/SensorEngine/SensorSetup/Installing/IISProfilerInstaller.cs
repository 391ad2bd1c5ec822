/*
 * Builds the environment variables that enable the profiler in IIS worker processes by its COM
 * profiler ID, then passes them to the IIS environment helper, which adds them on install and
 * removes them on uninstall. Both directions call CreateProfilerEnvironment with the directories
 * captured in the constructor. Flags read from configuration can add explicit profiler DLL paths,
 * the binding workaround variable and a config file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telrario.AgentServices.SensorEngine.SensorSetup.Installing.Clients;
using Telrario.Common.Configurations;
using Telrario.Common.Configurations.Internals.Helpers;
using Telrario.Common.Logs;
using Telrario.Common.Utilities;

namespace Telrario.AgentServices.SensorEngine.SensorSetup.Installing
{
    /// <summary>
    /// This class installs/uninstalls from the IIS registry using Environment Variable approach.
    /// </summary>
    public class IISProfilerInstaller : IISBaseProfilerInstaller
    {
        private readonly IIISEnvironmentHelper _iisEnvironmentHelper;
        /// <summary>
        /// Used only when the service-path flag is on, to locate the config file whose path is
        /// handed to the sensors.
        /// </summary>
        private readonly ConfigFileFinder _configFileFinder;

        private readonly string _installDirectory;
        private readonly string _dataDirectory;
        private readonly bool _setupWithProfilerPaths;
        private readonly bool _enableBinderWorkaround;
        private bool _useServicePathForSensorsYaml;

        public IISProfilerInstaller(
            ITelrarioDirectoryProvider directoryProvider,
            IIISClient iisClient,
            IIISEnvironmentHelper iisEnvironmentHelper,
            IConfiguration configuration,
            ConfigFileFinder configFileFinder)
            : base(iisClient)
        {
            _iisEnvironmentHelper = iisEnvironmentHelper;
            _configFileFinder = configFileFinder;
            _useServicePathForSensorsYaml = configuration.GetBoolValue("agent.dotnet.secret.use_service_path_for_config");
            _installDirectory = directoryProvider.InstallDirectoryService;
            _dataDirectory = directoryProvider.DataDirectory;
            _setupWithProfilerPaths = configuration.GetBoolValue("agent.dotnet.setup_iis_with_profiler_paths");
            _enableBinderWorkaround = configuration.GetBoolValue("agent.dotnet.secret.try_binding_from_install_directory_workaround");
        }

        protected override Task<bool> InstallCore(CancellationToken cancellationToken = default)
        {
            var environmentVariables = CreateProfilerEnvironment(_installDirectory, _dataDirectory);
            _iisEnvironmentHelper.AddEnvironmentVariablesForIIS(environmentVariables);
            return Task.FromResult(true);
        }

        protected override Task<bool> UninstallCore(CancellationToken cancellationToken = default)
        {
            // Uninstall rebuilds the set, so the config-path key is included only if the file
            // exists when uninstall runs.
            var environmentVariables = CreateProfilerEnvironment(_installDirectory, _dataDirectory);
            _iisEnvironmentHelper.RemoveEnvironmentVariablesForIIS(environmentVariables);
            return Task.FromResult(true);
        }

        private Dictionary<string, string> CreateProfilerEnvironment(string installDirectory, string dataDirectory)
        {
            var environmentVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "COR_ENABLE_PROFILING", "0x1" },
                { "COR_PROFILER", "{EFEB8EE0-6D39-4347-A5FE-4D0C88BC5BC1}" },
                { "TELRARIO_DATA_DIRECTORY", dataDirectory },
                { "TELRARIO_INSTALL_DIRECTORY", installDirectory },
                { "TELRARIO_IIS_ONLY", "true" }
            };

            // Without this flag no COR_PROFILER_PATH variables are set, so the runtime finds the
            // profiler through the COM registration of the ID above.
            if (_setupWithProfilerPaths)
            {
                // Both paths point into the install directory, one DLL per bitness, and the
                // runtime picks whichever matches the worker process.
                environmentVariables.Add("COR_PROFILER_PATH_32", Path.Combine(installDirectory, "TelrarioProfiler-32.dll"));
                environmentVariables.Add("COR_PROFILER_PATH_64", Path.Combine(installDirectory, "TelrarioProfiler-64.dll"));
            }

            if (_enableBinderWorkaround)
            {
                Logging.GlobalLogger.Warn("'agent.dotnet.secret.try_binding_from_install_directory_workaround' is enabled. Undefined runtime behavior may occur.");
                environmentVariables.Add("TELRARIO_TRY_BINDING_FROM_INSTALL_DIRECTORY", true.ToString());
            }

            if (_useServicePathForSensorsYaml)
            {
                // Both conditions must hold. If the finder fails, defaultLocation is whatever its
                // out value holds, and the warning below prints that value unchanged.
                if (_configFileFinder.TryGetConfigFileLocation(out var defaultLocation)
                    && File.Exists(defaultLocation)
                )
                {
                    // No earlier step sets this key, so Add cannot throw on a duplicate here.
                    environmentVariables.Add("TELRARIO_CONFIG_PATH", defaultLocation);
                    Logging.GlobalLogger.Warn($"'agent.dotnet.secret.use_service_path_for_config' is enabled. '{defaultLocation}' will be used for the config yaml path. 'TELRARIO_CONFIG_PATH' will be set in sensors.");
                }
                else
                {
                    Logging.GlobalLogger.Warn($"'agent.dotnet.secret.use_service_path_for_config' was enabled but '{defaultLocation}' could not be found so setting will be ignored.");
                }
            }
            // The set holds five base entries plus up to four optional ones, depending on the
            // three flags.
            return environmentVariables;
        }
    }
}
