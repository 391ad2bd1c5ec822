using System;

namespace Telrario.TeamServer.Utilities
{
    /// <summary>
    /// Marks a static method without parameters that warms up code paths before first use.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PreJitAttribute : Attribute
    {
    }
}
