namespace System.Runtime.CompilerServices
{
    /// <summary>Lets the compiler emit init accessors and records for this target framework.</summary>
    internal static class IsExternalInit
    {
    }
}
