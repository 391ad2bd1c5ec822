/*
 * Three outcomes a telemetry submission reports back to its caller.
 */
namespace Telrario.Common.Telemetry.Models
{
    public enum TelemetrySubmissionResult
    {
        Success,
        TransientError,
        PermanentError
    }
}
