/*
 * Runs the action on the logger inside an IgnoreExceptions scope of the current telemetry context,
 * which is disposed even if the action throws.
 */
using Telrario.Common.Logs.Internal;
using NLog;
using System;

namespace Telrario.Common.Logs
{
    public static class TelemetryLoggingExtensions
    {
        public static void IgnoreInTelemetry(this ILogger logger, Action<ILogger> action)
        {
            using (TelemetryLoggingContext.Current.IgnoreExceptions())
            {
                action(logger);
            }
        }
    }
}
