using System.IO;
using Telrario.Common.Wrappers;

namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Implementation of <see cref="ITelrarioDirectoryProvider"/> to determine the correct directories for writing Telrario files.
    /// </summary>
    public class TelrarioDirectoryProvider : ITelrarioDirectoryProvider
    {
        /// <summary>
        /// Environment variable that may be used to override the desired Telrario data directory.
        /// </summary>
        public const string TelrarioDataDirectory = "TELRARIO_DATA_DIRECTORY";

        /// <summary>
        /// Environment variable that may be used to override the desired Telrario CoreClr data directory.
        /// </summary>
        public const string TelrarioCoreClrDataDirectory = "TELRARIO_CORECLR_DATA_DIRECTORY";

        /// <summary>
        /// Environment variable that may be used to override the desired Telrario log directory.
        /// </summary>
        public const string TelrarioLogsDirectory = "TELRARIO_LOGS_DIRECTORY";

        /// <summary>
        /// Environment variable that may be used to override the desired Telrario CoreClr log directory.
        /// </summary>
        public const string TelrarioCoreClrLogsDirectory = "TELRARIO_CORECLR_LOGS_DIRECTORY";

        /// <summary>
        /// Environment variable that may be used to override the desired Telrario install directory.
        /// </summary>
        public const string TelrarioInstallDirectory = "TELRARIO_INSTALL_DIRECTORY";

        /// <summary>
        /// Environment variable that may be used to override the desired Telrario CoreClr install directory.
        /// </summary>
        public const string TelrarioCoreClrInstallDirectory = "TELRARIO_CORECLR_INSTALL_DIRECTORY";

        /// <summary>
        /// When set to true, the Telrario.NET agent should only be loading into IIS instances.
        /// </summary>
        public const string TelrarioIisOnly = "TELRARIO_IIS_ONLY";

        private const string DataDirectoryDefault = "dotnet";
        private const string DataDirectoryCoreClrDefault = "dotnet-core";

        private const string AzureLogDirectoryDefaultWindows = @"D:\home\logFiles\Telrario\dotnet";
        private const string AzureLogDirectoryCoreClrDefaultWindows = @"D:\home\logFiles\Telrario\dotnet-core";
        private const string AzureLogDirectoryCoreClrDefaultLinux = @"/home/LogFiles/telrario/dotnet-core";

        /// <summary>
        /// See AmazonWebServices.htm
        /// </summary>
        private const string LogDirectoryCoreClrDefaultLinux = @"/var/tmp/telrario/dotnet-core/logs";

        /// <summary>
        /// See AmazonWebServices.htm
        /// </summary>
        private const string DataDirectoryCoreClrDefaultLinux = "/etc/telrario/dotnet-core";

        private const string TelrarioDirName = "telrario";
        private const string LogDirectoryName = "logs";
        private const string AutoUpdateInstallDirectoryName = "Installer";
        private const string TelrarioRegistryKey = @"SOFTWARE\Telrario Security, Inc.\Telrario.NET";
        private const string DataDirectoryRegistryValueKey = "DataDirectory";

        /// <inheritdoc />
        public string DataDirectory { get; }

        /// <inheritdoc />
        public string LogDirectory { get; }

        /// <inheritdoc />
        public string InstallDirectorySensors { get; }

        /// <inheritdoc />
        public string InstallDirectoryService { get; }

        /// <inheritdoc />
        public string AutoUpdateInstallerDirectory { get; }

        /// <summary>
        /// CTOR
        /// </summary>
        public TelrarioDirectoryProvider(IEnvironmentWrap environmentWrap, IRuntimeUtil runtimeUtil, IRegistryWrap registryWrap, IDirectoryWrap directoryWrap)
        {
            // DataDirectory must be set first: the log directory on Windows and the auto-update
            // directory are both derived from it.
            DataDirectory = GetDataDirectory(environmentWrap, runtimeUtil, registryWrap);
            LogDirectory = GetLogDirectory(environmentWrap, runtimeUtil, DataDirectory);
            InstallDirectorySensors = GetInstallDirectorySensors(environmentWrap, runtimeUtil, directoryWrap);
            // The installer directory always sits under the data directory, so a data-directory
            // override moves it too, e.g. C:\ProgramData\telrario\dotnet\Installer.
            AutoUpdateInstallerDirectory = Path.Combine(DataDirectory, AutoUpdateInstallDirectoryName);
            InstallDirectoryService = GetInstallDirectoryService(environmentWrap, runtimeUtil);
        }

        /// <summary>
        /// See TELRARIO-405 - should use common directory that is accessible by service account and IIS application pool.
        /// Data directory will contain file "telrario_config.yaml" and config resources, auto-update data directory, etc.
        /// </summary>
        /// <returns>File path for Telrario config data.</returns>
        private static string GetDataDirectory(IEnvironmentWrap environmentWrap, IRuntimeUtil runtimeUtil, IRegistryWrap registryWrap)
        {
            // Only one override variable is read, chosen by runtime: the CoreClr variable on .NET
            // Core, the plain one otherwise.
            string dataDirectory = environmentWrap.GetEnvironmentVariable(runtimeUtil.NetCore ? TelrarioCoreClrDataDirectory : TelrarioDataDirectory);
            if (!string.IsNullOrEmpty(dataDirectory))
            {
                return dataDirectory;
            }

            // The registry is read only on .NET Framework and only when a wrapper is present and
            // available. A non-string registry value becomes null and falls through to the
            // defaults.
            if (runtimeUtil.NetFramework && registryWrap != null && registryWrap.IsAvailable)
            {
                // Only look in the lower-level-key because this agent config value will never (?) be set at the upper-level (WOW6432Node)
                dataDirectory = registryWrap.GetValue(TelrarioRegistryKey, DataDirectoryRegistryValueKey, null, true) as string;
            }

            // An empty registry value counts as unset, the same as a missing one.
            if (dataDirectory == null || string.IsNullOrEmpty(dataDirectory))
            {
                if (runtimeUtil.OsWindows)
                {
                    string commonAppData = environmentWrap.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                    string dataDirectoryName = runtimeUtil.NetCore ? DataDirectoryCoreClrDefault : DataDirectoryDefault;
                    // Example: with common app data at C:\ProgramData on .NET Core this gives
                    // C:\ProgramData\telrario\dotnet-core.
                    dataDirectory = Path.Combine(Path.Combine(commonAppData, TelrarioDirName), dataDirectoryName);
                }
                else
                {
                    // Every non-Windows OS gets this fixed path, whatever the runtime flag says.
                    dataDirectory = DataDirectoryCoreClrDefaultLinux;
                }
            }

            return dataDirectory;
        }

        /// <summary>
        /// See TELRARIO-407 - should use temp directory since log files are being written by
        /// the service, sensors and IIS - and sensors may be running in a number of other
        /// applications.
        /// </summary>
        private static string GetLogDirectory(IEnvironmentWrap environmentWrap, IRuntimeUtil runtimeUtil, string dataDirectory)
        {
            string logDirectory = environmentWrap.GetEnvironmentVariable(runtimeUtil.NetCore ? TelrarioCoreClrLogsDirectory : TelrarioLogsDirectory);
            if (!string.IsNullOrEmpty(logDirectory))
            {
                return logDirectory;
            }

            // The Azure check comes before the data-directory default, so in Azure the logs never
            // follow a data-directory override from the environment or registry.
            if (runtimeUtil.AzureEnvironment)
            {
                if (runtimeUtil.OsWindows)
                {
                    logDirectory = runtimeUtil.NetCore ? AzureLogDirectoryCoreClrDefaultWindows : AzureLogDirectoryDefaultWindows;
                }
                else
                {
                    logDirectory = AzureLogDirectoryCoreClrDefaultLinux;
                }
                return logDirectory;
            }

            if (runtimeUtil.OsWindows)
            {
                // Example: C:\ProgramData\telrario\dotnet\logs when the data directory is the
                // Windows default.
                logDirectory = Path.Combine(dataDirectory, LogDirectoryName);
            }
            else
            {
                // Outside Azure, non-Windows logs ignore the data directory entirely.
                logDirectory = LogDirectoryCoreClrDefaultLinux;
            }

            return logDirectory;
        }

        /// <summary>
        /// Gets the config defined install directory - or the default directory. This is the
        /// directory where Telrario.NET (sensors) is installed - used as a last resort to find
        /// the sensors directory.
        /// </summary>
        private static string GetInstallDirectorySensors(IEnvironmentWrap environmentWrap, IRuntimeUtil runtimeUtil, IDirectoryWrap directoryWrap)
        {
            string installDirectory = environmentWrap.GetEnvironmentVariable(runtimeUtil.NetCore ? TelrarioCoreClrInstallDirectory : TelrarioInstallDirectory);
            if (!string.IsNullOrEmpty(installDirectory))
            {
                return installDirectory;
            }

            // The default is the parent of the common assembly directory. When that directory has
            // no parent (a root), the directory itself is used.
            IDirectoryInfoWrap parent = directoryWrap.GetParent(runtimeUtil.CommonAssemblyDirectory);
            return parent != null ? parent.FullName : runtimeUtil.CommonAssemblyDirectory;
        }

        /// <summary>
        /// The Telrario agent service application.
        /// </summary>
        private static string GetInstallDirectoryService(IEnvironmentWrap environmentWrap, IRuntimeUtil runtimeUtil)
        {
            // This reads the same override variable as the sensors install directory, so one
            // setting moves both.
            string installDirectory = environmentWrap.GetEnvironmentVariable(runtimeUtil.NetCore ? TelrarioCoreClrInstallDirectory : TelrarioInstallDirectory);
            if (string.IsNullOrEmpty(installDirectory))
            {
                // On .NET Core with no override this is empty, which resolves to the current
                // directory below.
                installDirectory = runtimeUtil.NetCore ? string.Empty : runtimeUtil.CommonAssemblyDirectory;
            }

            // Relative values resolve against the process working directory, so the result depends
            // on where the process was started.
            return Path.GetFullPath(Path.IsPathRooted(installDirectory) ? installDirectory : Path.Combine(Directory.GetCurrentDirectory(), installDirectory));
        }
    }
}
