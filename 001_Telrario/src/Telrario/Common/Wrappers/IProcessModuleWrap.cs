/*
 * One loaded module of a process, giving its file path, module name and file version parts.
 */
namespace Telrario.Common.Wrappers
{
    using System.Diagnostics;

    public interface IProcessModuleWrap
    {
        string FileName { get; }

        string ModuleName { get; }

        IFileVersionInfoWrap FileVersionInfo { get; }
    }
}
