using System;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;

namespace Telrario.Common.Telemetry.Data.Getters
{
    public class KernelVersionGetter
    {
        public string GetKernelVersion() => Environment.OSVersion.Version.ToString();
    }

    public class OsPlatformGetter
    {
        public PlatformID GetOsPlatform() => Environment.OSVersion.Platform;
    }

    /// <summary>
    /// A container is recognised by the variable the .NET container images set, or by Docker's
    /// marker file.
    /// </summary>
    public class IsDockerContainerGetter
    {
        private readonly IEnvironmentWrap _environmentWrap;
        private readonly IFileWrap _fileWrap;

        public IsDockerContainerGetter(IEnvironmentWrap environmentWrap, IFileWrap fileWrap)
        {
            _environmentWrap = environmentWrap;
            _fileWrap = fileWrap;
        }

        public bool IsDockerContainer()
        {
            return string.Equals(_environmentWrap.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER"), "true", StringComparison.OrdinalIgnoreCase)
                   || _fileWrap.Exists("/.dockerenv");
        }
    }

    /// <summary>
    /// Release builds are the public ones.
    /// </summary>
    public class IsPublicTelemetryBuild
    {
        public bool IsPublicBuild()
        {
#if DEBUG
            return false;
#else
            return true;
#endif
        }
    }

    /// <summary>
    /// How the agent came onto the machine: the Azure App Service extension, the installer (which
    /// writes the agent's registry key) or unknown.
    /// </summary>
    public class AgentInstallTypeGetter
    {
        private const string TelrarioRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Telrario Security, Inc.\Telrario.NET";

        private readonly IRuntimeUtil _runtimeUtil;
        private readonly IRegistryWrap _registryWrap;

        public AgentInstallTypeGetter(IRuntimeUtil runtimeUtil, IRegistryWrap registryWrap)
        {
            _runtimeUtil = runtimeUtil;
            _registryWrap = registryWrap;
        }

        public string GetAgentInstallType()
        {
            if (_runtimeUtil.AzureEnvironment)
            {
                return "AzureAppService";
            }

            if (_registryWrap.IsAvailable && _registryWrap.GetValue(TelrarioRegistryKey, "DataDirectory", null) != null)
            {
                return "Installer";
            }

            return "Unknown";
        }
    }
}
