/*
 * Copies a ProcessModuleCollection into a list of wrappers once, in the constructor, so
 * enumeration and Count use that snapshot, not the live process.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Telrario.Common.Wrappers
{
    public class ProcessModuleCollectionWrap : IProcessModuleCollectionWrap
    {
        private readonly List<IProcessModuleWrap> _modules = new List<IProcessModuleWrap>();

        public ProcessModuleCollectionWrap(ProcessModuleCollection modules)
        {
            foreach (var module in modules)
            {
                // The collection enumerates as object, so each item is type-tested and any
                // non-ProcessModule is skipped.
                if (module is ProcessModule processModule)
                {
                    _modules.Add(new ProcessModuleWrap(processModule));
                }
            }
        }

        public IEnumerator<IProcessModuleWrap> GetEnumerator()
        {
            return _modules.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => _modules.Count;
    }
}
