/*
 * Declares a single yes-or-no check for whether telemetry opt-out applies.
 */
namespace Telrario.Common.Telemetry
{
    public interface ITelemetryOptOut
    {
        bool IsOptOutActive();
    }
}
