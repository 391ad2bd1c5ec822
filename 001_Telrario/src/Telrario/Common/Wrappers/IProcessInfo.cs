/*
 * Disposable view of one process, giving its id, name, main module, loaded modules and native
 * handle; dispose it after use.
 */
namespace Telrario.Common.Wrappers
{
    using System;

    public interface IProcessInfo : IDisposable
    {
        int Id { get; }

        string ProcessName { get; }

        IProcessModuleWrap MainModule { get; }

        IProcessModuleCollectionWrap Modules { get; }

        IntPtr Handle { get; }
    }
}
