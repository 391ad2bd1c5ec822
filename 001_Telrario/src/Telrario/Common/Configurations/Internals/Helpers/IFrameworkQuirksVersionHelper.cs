using System;

namespace Telrario.Common.Configurations.Internals.Helpers
{
    /// <summary>
    /// The .NET Framework version the hosting application targets (its compatibility quirks).
    /// </summary>
    public interface IFrameworkQuirksVersionHelper
    {
        bool TryGetQuirksVersion(out Version version);
    }
}
