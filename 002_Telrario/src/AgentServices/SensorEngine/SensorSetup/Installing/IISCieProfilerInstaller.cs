/*
 * Builds the environment variables that make IIS worker processes load the profiler through the
 * CLR Instrumentation Engine proxy, then passes them to the IIS environment helper, which adds
 * them on install and removes them on uninstall. InstallCore and UninstallCore both call
 * CreateProfilerEnvironment with the directories read at construction, so both directions work on
 * the same key names. On install, a 32-bit or 64-bit proxy path goes into the set only when that
 * engine DLL exists on disk, and if neither exists a FileNotFoundException is thrown before
 * anything is added. Uninstall builds the same keys without the file checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telrario.AgentServices.SensorEngine.SensorSetup.Installing.Clients;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;

namespace Telrario.AgentServices.SensorEngine.SensorSetup.Installing
{
    /// <summary>
    /// This class installs/uninstalls from the IIS registry using Environment Variable approach
    /// using the CIE(CLR Instrumentation Engine) to facilitate .NET Core + IIS.
    /// </summary>
    public class IISCieProfilerInstaller : IISBaseProfilerInstaller
    {
        private readonly IRuntimeUtil _runtimeUtil;
        private readonly IEnvironmentWrap _environmentWrap;
        private readonly IFileWrap _fileWrap;
        /// <summary>
        /// Receives the finished variable set for adding or removing; no variable is written
        /// anywhere else in this class.
        /// </summary>
        private readonly IIISEnvironmentHelper _iisEnvironmentHelper;

        /// <summary>
        /// Used as the value of the install-directory variable and as the folder that holds the
        /// four engine config files named in CreateProfilerEnvironment.
        /// </summary>
        private readonly string _installDirectory;
        private readonly string _dataDirectory;
        private readonly bool _setupWithProfilerPaths;
        private readonly bool _enableBinderWorkaround;

        public IISCieProfilerInstaller(
            ITelrarioDirectoryProvider directoryProvider,
            IIISClient iisClient,
            IRuntimeUtil runtimeUtil,
            IEnvironmentWrap environmentWrap,
            IFileWrap fileWrap,
            IIISEnvironmentHelper iisEnvironmentHelper,
            IConfiguration configuration)
            : base(iisClient)
        {
            _installDirectory = directoryProvider.InstallDirectoryService;
            _runtimeUtil = runtimeUtil;
            _dataDirectory = directoryProvider.DataDirectory;
            _environmentWrap = environmentWrap;
            _fileWrap = fileWrap;
            _iisEnvironmentHelper = iisEnvironmentHelper;
            // Read once here; under this engine the setting only produces a warning and adds no
            // profiler DLL paths.
            _setupWithProfilerPaths = configuration.GetBoolValue("agent.dotnet.setup_iis_with_profiler_paths");
            // When true, CreateProfilerEnvironment adds one extra binding variable, on both
            // install and uninstall.
            _enableBinderWorkaround = configuration.GetBoolValue("agent.dotnet.secret.try_binding_from_install_directory_workaround");
        }

        protected override Task<bool> InstallCore(CancellationToken cancellationToken = default)
        {
            Logging.GlobalLogger.Debug(() => "Enabling Telrario.NET Profiler via IIS Environment using CIE");
            // May throw FileNotFoundException when no engine proxy DLL is found, and the exception
            // leaves this method before the helper is called.
            var environmentVariables = this.CreateProfilerEnvironment(_installDirectory, _dataDirectory);
            _iisEnvironmentHelper.AddEnvironmentVariablesForIIS(environmentVariables);

            // The result is always true; failure shows up only as an exception.
            return Task.FromResult(true);
        }

        protected override Task<bool> UninstallCore(CancellationToken cancellationToken = default)
        {
            Logging.GlobalLogger.Debug(() => "Disabling Telrario.NET Profiler via IIS Environment using CIE");
            // Passing true skips the missing-engine check so uninstall works after the engine is
            // gone; the set then still holds the path variables install added.
            var environmentVariables = this.CreateProfilerEnvironment(_installDirectory, _dataDirectory, true);
            // Removal works from the key names built for install, so any change to the dictionary
            // affects both directions.
            _iisEnvironmentHelper.RemoveEnvironmentVariablesForIIS(environmentVariables);
            return Task.FromResult(true);
        }

        private Dictionary<string, string> CreateProfilerEnvironment(string installDirectory, string dataDirectory, bool isUninstalling = false)
        {
            // Case-insensitive keys match how Windows treats environment variable names, so a
            // later assignment with different casing overwrites an entry instead of adding a
            // second one.
            var environmentVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "COR_ENABLE_PROFILING", "1" },
                { "COR_PROFILER", "{324F817A-7420-4E6D-B3C1-143FBED6D855}" },
                { "CORECLR_ENABLE_PROFILING", "1" },
                { "CORECLR_PROFILER", "{324F817A-7420-4E6D-B3C1-143FBED6D855}" },
                {
                    "MicrosoftInstrumentationEngine_ConfigPath32_TelrarioX86Config",
                    Path.Combine(installDirectory, "TelrarioCieProfiler-32.config")
                },
                {
                    "MicrosoftInstrumentationEngine_ConfigPath64_TelrarioX64Config",
                    Path.Combine(installDirectory, "TelrarioCieProfiler-64.config")
                },
                {
                    "MicrosoftInstrumentationEngine_ConfigPath32_TelrarioCoreClrX86Config",
                    Path.Combine(installDirectory, "TelrarioCieCoreClrProfiler-32.config")
                },
                {
                    "MicrosoftInstrumentationEngine_ConfigPath64_TelrarioCoreClrX64Config",
                    Path.Combine(installDirectory, "TelrarioCieCoreClrProfiler-64.config")
                },
                { "MicrosoftInstrumentationEngine_DisableCodeSignatureValidation", "1" },
                { "TELRARIO_DATA_DIRECTORY", dataDirectory },
                { "TELRARIO_INSTALL_DIRECTORY", installDirectory },
                { "TELRARIO_IIS_ONLY", "true" }
            };

            // Becomes true once at least one proxy path is added, and decides whether the
            // missing-engine exception below is thrown.
            var foundCIEDll = false;

            var cieProfilerPath32 = Path.Combine(
                _environmentWrap.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                @"Microsoft CLR Instrumentation Engine",
                @"Proxy",
                @"v1",
                @"InstrumentationEngine.ProfilerProxy_x86.dll");

            // A single proxy DLL serves both the .NET Framework (COR_) and the .NET Core
            // (CORECLR_) variables, so both get the same path.
            if (isUninstalling || _fileWrap.Exists(cieProfilerPath32))
            {
                Logging.GlobalLogger.Debug(() => $"Found the 32-bit CLR Instrumentation Engine library at {cieProfilerPath32}");
                environmentVariables["COR_PROFILER_PATH_32"] = cieProfilerPath32;
                environmentVariables["CORECLR_PROFILER_PATH_32"] = cieProfilerPath32;
                foundCIEDll = true;
            }
            else
            {
                Logging.GlobalLogger.Info(() => $"The 32-bit CLR Instrumentation Engine library was not found at {cieProfilerPath32}");
            }

            // On a 32-bit OS the 64-bit lookup is skipped, so there only the 32-bit engine can
            // satisfy the check below.
            if (_runtimeUtil.X64BitOperatingSystem)
            {
                // we know we're an x64 OS, but we might be in an x86 process.
                var programW6432 = _environmentWrap.GetEnvironmentVariable("ProgramW6432");
                // ProgramW6432 names the 64-bit Program Files folder even from a 32-bit process,
                // where the ProgramFiles special folder would resolve to the x86 folder. The
                // fallback covers a variable that is unset or empty.
                if (programW6432 == null || string.IsNullOrEmpty(programW6432))
                {
                    programW6432 = _environmentWrap.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }

                var cieProfilerPath64 = Path.Combine(
                           programW6432,
                           @"Microsoft CLR Instrumentation Engine",
                           @"Proxy",
                           @"v1",
                           @"InstrumentationEngine.ProfilerProxy_x64.dll");

                if (isUninstalling || _fileWrap.Exists(cieProfilerPath64))
                {
                    Logging.GlobalLogger.Debug(() => $"Found the 64-bit CLR Instrumentation Engine library at {cieProfilerPath64}");
                    environmentVariables["COR_PROFILER_PATH_64"] = cieProfilerPath64;
                    environmentVariables["CORECLR_PROFILER_PATH_64"] = cieProfilerPath64;
                    foundCIEDll = true;
                }
                else
                {
                    Logging.GlobalLogger.Info(() => $"The 64-bit CLR Instrumentation Engine library was not found at {cieProfilerPath64}");
                }
            }

            // Only logged; this flag changes none of the variables in this method.
            if (_setupWithProfilerPaths)
            {
                Logging.GlobalLogger.Warn("'agent.dotnet.setup_iis_with_profiler_paths' is enabled, but has no effect under CIE. The profiler must be COM registered when CIE is enabled.");
            }

            // Example: on install with neither DLL present, foundCIEDll stays false and this
            // throws. With only the 64-bit DLL present, install goes on with just the 64-bit path
            // variables.
            if (!foundCIEDll && !isUninstalling)
            {
                throw new FileNotFoundException("Version 1.x of the CLR Instrumentation Engine (either 32-bit or 64-bit) must be installed, but neither were found.");
            }

            if (_enableBinderWorkaround)
            {
                Logging.GlobalLogger.Warn("'agent.dotnet.secret.try_binding_from_install_directory_workaround' is enabled. Undefined runtime behavior may occur.");
                // Add is used here because the key is never set earlier in this method, so it
                // cannot collide. bool.ToString() yields the string "True".
                environmentVariables.Add("TELRARIO_TRY_BINDING_FROM_INSTALL_DIRECTORY", true.ToString());
            }

            return environmentVariables;
        }
    }
}
