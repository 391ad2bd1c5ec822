/*
 * Reports the CLR version loaded in the current process by finding the clr.dll module and taking
 * the major, minor and build parts of its file version. The result is cached after the first
 * successful lookup, and a lookup that finds no such module throws.
 */
namespace Telrario.Common.Utilities
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    public class NetFrameworkInProcessVersionProvider : INetFrameworkVersionProvider
    {
        private Version _currentVersion;

        public Version GetInstalledVersion()
        {
            if (this._currentVersion == null)
            {
                var modules = Process.GetCurrentProcess().Modules.Cast<ProcessModule>();
                var module = modules.FirstOrDefault(x => x.ModuleName.Equals("clr.dll", StringComparison.OrdinalIgnoreCase));
                var versionInfo = module?.FileVersionInfo;

                if (versionInfo != null)
                {
                    // The file's revision part is left out of the version.
                    this._currentVersion = new Version(versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart);
                }

                if (this._currentVersion == null)
                {
                    throw new Exception($"Unable to determine .NET Framework version (in-process).");
                }
            }

            return this._currentVersion;
        }
    }
}
