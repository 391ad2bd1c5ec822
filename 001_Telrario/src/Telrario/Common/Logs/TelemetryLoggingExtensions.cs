/*
 * Runs an action with the logger while telemetry ignores exceptions, disposing that scope when the
 * action returns or throws.
 */
using System;
using Telrario.Common.Logs.Internal;
using NLog;

namespace Telrario.Common.Logs;

public static class TelemetryLoggingExtensions
{
    public static void IgnoreInTelemetry(this ILogger logger, Action<ILogger> action)
    {
        using var _ = TelemetryLoggingContext.Current.IgnoreExceptions();
        action(logger);
    }
}
