/*
 * Pairs a module name with its version; both properties can still be set after construction.
 */
namespace Telrario.Common.Utilities
{
    using System;
    using Telrario.Common.Configurations;

    public class ProfilerVersionInfo
    {
        public string ModuleName { get; set; }

        public Version Version { get; set; }

        public ProfilerVersionInfo(string moduleName, Version version)
        {
            ModuleName = moduleName;
            Version = version;
        }
    }
}
