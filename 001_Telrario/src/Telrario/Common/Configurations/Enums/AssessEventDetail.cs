namespace Telrario.Common.Configurations.Enums
{
    /// <summary>
    /// The values captured by Assess vulnerability events.
    /// </summary>
    public enum AssessEventDetail
    {
        Full,
        Minimal
    }
}
