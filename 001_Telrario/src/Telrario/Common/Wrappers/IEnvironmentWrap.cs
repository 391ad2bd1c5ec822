/*
 * Abstraction over machine facts, the command line, the current directory and environment
 * variables, so an implementation other than the live process environment can be supplied.
 */
namespace Telrario.Common.Wrappers
{
    using Microsoft.Win32.SafeHandles;
    using System;
    using System.Runtime.Versioning;
    using System.Security.AccessControl;

    public interface IEnvironmentWrap
    {
        string CommandLine { get; }
        string MachineName { get; }
        Version Version { get; }
        OperatingSystem OsVersion { get; }
        /// <summary>
        /// Kept separate from OsVersion and typed as a plain Version rather than an
        /// OperatingSystem.
        /// </summary>
        Version OsVersionVersion { get; }
        bool UserInteractive { get; }
        string CurrentDirectory { get; }
        
        string ExpandEnvironmentVariables(string name);
        string GetEnvironmentVariable(string name);
        /// <summary>
        /// The only member of this interface that changes state; all the others only read.
        /// </summary>
        void SetEnvironmentVariable(string variable, string value);
        string GetFolderPath(Environment.SpecialFolder specialFolderType);
    }
}
