/*
 * Holds one reported configuration key, the value to show for it, and its provider's friendly name
 * and metadata.
 */
using Telrario.Common.Configurations.Internals.Models;

namespace Telrario.Common.Configurations.Internals.Helpers
{
    public record DefaultConfigurationReporterResult(string Key, string ResponseValue, string ProviderFriendlyName, string ProviderFriendlyMetadata);
}
