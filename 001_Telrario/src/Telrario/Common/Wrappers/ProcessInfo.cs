/*
 * Wraps a Process to expose its id, name, handle and modules; MainModule and Modules build a new
 * wrapper on every read, and Dispose releases the Process.
 */
using System.Diagnostics;

namespace Telrario.Common.Wrappers
{
    public class ProcessInfo : IProcessInfo
    {
        private readonly Process _process;

        public int Id => _process.Id;
        public string ProcessName => _process.ProcessName;
        public IProcessModuleWrap MainModule => new ProcessModuleWrap(_process.MainModule);
        public IProcessModuleCollectionWrap Modules => new ProcessModuleCollectionWrap(_process.Modules);
        public nint Handle => _process.Handle;

        public ProcessInfo(Process process)
        {
            _process = process;
        }

        public void Dispose()
        {
            _process?.Dispose();
        }
    }
}
