/*
 * Wraps a ProcessModule that may be absent: after the parameterless constructor, FileName and
 * ModuleName return null and FileVersionInfo wraps a null value.
 */
using System.Diagnostics;

namespace Telrario.Common.Wrappers
{
    public class ProcessModuleWrap : IProcessModuleWrap
    {
        private readonly ProcessModule _processModule;

        public string FileName => _processModule?.FileName;
        public string ModuleName => _processModule?.ModuleName;
        public IFileVersionInfoWrap FileVersionInfo => new FileVersionInfoWrap(_processModule?.FileVersionInfo);

        public ProcessModuleWrap()
        {
        }
        public ProcessModuleWrap(ProcessModule processModule)
        {
            _processModule = processModule;
        }
    }
}
