/*
 * Decides whether telemetry is switched off by reading two environment variables through the
 * injected environment wrapper; either one holding a truthy value is enough.
 */
using Telrario.Common.Wrappers;
using System;

namespace Telrario.Common.Telemetry
{
    public class TelemetryOptOut : ITelemetryOptOut
    {
        private const string OptOutEnvironmentVariableName = "TELRARIO_AGENT_TELEMETRY_OPTOUT";

        private const string LegacyOptOutEnvironmentVariableName = "TELRARIO_DOTNET_TELEMETRY_OPTOUT";

        private readonly IEnvironmentWrap _environmentWrap;

        public TelemetryOptOut(IEnvironmentWrap environmentWrap)
        {
            _environmentWrap = environmentWrap;
        }

        public bool IsOptOutActive()
        {
            // The second variable is read only when the first is not truthy, since ||
            // short-circuits.
            return CheckEnvironmentVariable(OptOutEnvironmentVariableName) || CheckEnvironmentVariable(LegacyOptOutEnvironmentVariableName);
        }

        private bool CheckEnvironmentVariable(string optOutEnvironmentVariableName)
        {
            var userValue = _environmentWrap.GetEnvironmentVariable(optOutEnvironmentVariableName);
            // Trimming lets " true " count, while a null, empty or whitespace-only value gives
            // false.
            var trimmedValue = userValue?.Trim();

            if (string.IsNullOrEmpty(trimmedValue))
            {
                return false;
            }

            // Allow for truthy values to opt-out
            if (string.Equals(trimmedValue, true.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Allow for "1" as truthy value to opt-out
            if (string.Equals(trimmedValue, "1"))
            {
                return true;
            }

            // Any other value, such as "yes" or "0", leaves opt-out off.
            return false;
        }
    }
}
