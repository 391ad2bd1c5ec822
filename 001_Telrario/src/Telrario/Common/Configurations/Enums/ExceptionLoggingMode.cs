namespace Telrario.Common.Configurations.Enums
{
    /// <summary>
    /// Which exceptions are logged.
    /// </summary>
    public enum ExceptionLoggingMode
    {
        OFF,
        ALL
    }
}
