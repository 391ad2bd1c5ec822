/*
 * Turns a target framework name into a Version without throwing, reporting success or failure
 * through the bool result.
 */
using System;
using System.Runtime.Versioning;

namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Reads the version out of a target framework name: ".NETFramework,Version=v4.6.2" gives 4.6.2.
    /// </summary>
    public class TargetFrameworkVersionParser
    {
        public bool TryParse(string targetFrameworkName, out Version version)
        {
            version = null;
            if (string.IsNullOrEmpty(targetFrameworkName))
            {
                return false;
            }

            // A malformed name makes FrameworkName throw ArgumentException; that becomes false,
            // with version still null as set above.
            try
            {
                version = new FrameworkName(targetFrameworkName).Version;
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
