namespace Telrario.Common.Utilities
{
    /// <summary>
    /// The directories the agent reads and writes.
    /// </summary>
    public interface ITelrarioDirectoryProvider
    {
        string DataDirectory { get; }

        string LogDirectory { get; }

        string InstallDirectorySensors { get; }

        string InstallDirectoryService { get; }

        string AutoUpdateInstallerDirectory { get; }
    }
}
