namespace Telrario.Common.Configurations.Enums
{
    /// <summary>
    /// Whether stack traces are captured for Assess events.
    /// </summary>
    public enum StackTraceConfiguration
    {
        ALL,
        SOME,
        NONE
    }
}
