namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Facts about the runtime, process and operating system the agent runs in.
    /// </summary>
    public interface IRuntimeUtil
    {
        bool X64BitProcess { get; }

        bool X64BitOperatingSystem { get; }

        bool AzureEnvironment { get; }

        bool IisOnly { get; }

        bool InsideAgentService { get; }

        bool NetCore { get; }

        string NetCoreVersion { get; }

        bool NetFramework { get; }

        bool OsLinux { get; }

        bool OsMacOsx { get; }

        bool OsWindows { get; }

        string CommonAssemblyDirectory { get; }
    }
}
