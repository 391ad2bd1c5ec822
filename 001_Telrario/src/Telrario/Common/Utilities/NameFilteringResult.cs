namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Outcome of checking a name against the allow and deny lists.
    /// </summary>
    public enum NameFilteringResult
    {
        Passed,
        Denylisted,
        NotInAllowlist
    }
}
