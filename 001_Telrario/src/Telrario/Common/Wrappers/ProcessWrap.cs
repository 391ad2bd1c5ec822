/*
 * Wraps System.Diagnostics.Process behind IProcessWrap, listing the ids of processes still running
 * and returning the current process, or one found by id, as ProcessInfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Telrario.Common.Wrappers
{
    public class ProcessWrap : IProcessWrap
    {
        public IEnumerable<int> GetRunningProcessIds()
        {
            foreach (var process in Process.GetProcesses())
            {
                // Stays false when reading HasExited throws, so processes that cannot be queried
                // are still listed.
                var hasExited = false;
                try
                {
                    hasExited = process.HasExited;
                }
                catch
                {
                    // Do not crash when some random programs we have no access to die
                }
                // The id is read before Dispose releases the process object.
                var pid = process.Id;
                process.Dispose();

                if (hasExited)
                {
                    continue;
                }

                yield return pid;
            }
        }

        public IProcessInfo GetCurrentProcess()
        {
            return new ProcessInfo(Process.GetCurrentProcess());
        }

        public IProcessInfo GetProcessById(int pid)
        {
            try
            {
                return new ProcessInfo(Process.GetProcessById(pid));
            }
            catch (ArgumentException)
            {
                // Process.GetProcessById throws ArgumentException when no process has that id, so
                // callers get null instead.
                return null;
            }
        }
    }
}
