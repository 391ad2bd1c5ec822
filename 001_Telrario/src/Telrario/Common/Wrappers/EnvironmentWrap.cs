/*
 * Exposes System.Environment's process, machine and OS values, and its environment variable and
 * special folder calls, through IEnvironmentWrap; each member forwards straight to Environment.
 */
namespace Telrario.Common.Wrappers
{
    using System;

    public class EnvironmentWrap : IEnvironmentWrap
    {
        public string CommandLine => Environment.CommandLine;
        public string MachineName => Environment.MachineName;
        /// <summary>
        /// The version of the running common language runtime, not of the operating system.
        /// </summary>
        public Version Version => Environment.Version;
        public OperatingSystem OsVersion => Environment.OSVersion;
        /// <summary>
        /// Same as OsVersion.Version, read from Environment.OSVersion on each access.
        /// </summary>
        public Version OsVersionVersion => Environment.OSVersion.Version;
        public bool UserInteractive => Environment.UserInteractive;
        public string CurrentDirectory => Environment.CurrentDirectory;

        public string ExpandEnvironmentVariables(string name) => Environment.ExpandEnvironmentVariables(name);
        public string GetEnvironmentVariable(string name) => Environment.GetEnvironmentVariable(name);
        /// <summary>
        /// Changes the variable for the current process only.
        /// </summary>
        public void SetEnvironmentVariable(string variable, string value) => Environment.SetEnvironmentVariable(variable, value);
        public string GetFolderPath(Environment.SpecialFolder specialFolderType) => Environment.GetFolderPath(specialFolderType);
    }
}
