using System;

namespace Telrario.Common.Utilities
{
    public static class VersionUtil
    {
        /// <summary>
        /// The version of this agent, taken from the library's assembly version.
        /// </summary>
        public static readonly Version CurrentVersion = typeof(VersionUtil).Assembly.GetName().Version;
    }
}
