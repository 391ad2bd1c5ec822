/*
 * Process lookup that returns all running ids, the current process or one process by id; the
 * returned IProcessInfo objects are disposable.
 */
namespace Telrario.Common.Wrappers
{
    using System.Collections.Generic;

    public interface IProcessWrap
    {
        IEnumerable<int> GetRunningProcessIds();

        IProcessInfo GetCurrentProcess();

        IProcessInfo GetProcessById(int pid);
    }
}
