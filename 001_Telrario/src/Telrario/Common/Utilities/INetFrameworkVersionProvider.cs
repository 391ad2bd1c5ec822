/*
 * Declares one lookup for the installed .NET Framework version as a Version.
 */
using System;

namespace Telrario.Common.Utilities
{
    public interface INetFrameworkVersionProvider
    {
        Version GetInstalledVersion();
    }
}
