namespace Telrario.Common.SensorsMessages
{
    /// <summary>
    /// State of an application as reported by the sensors and the team server.
    /// </summary>
    public enum ApplicationStatus
    {
        Unreported,
        AppCreateFailed,
        Archived,
        MetadataError,
        ServerStartFailed,
        Error,
        ShouldBeAnalyzed,
        DoNotAnalyze,
        Trial,
        Found
    }
}
