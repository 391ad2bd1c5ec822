using Telrario.Common.Configurations.Internals.Models;

namespace Telrario.Common.Configurations.Internals.ValueOverriders
{
    /// <summary>
    /// Adjusts a provider's response before it is used.
    /// </summary>
    public interface IValueOverrider
    {
        void ApplyOverrides(ConfigurationRequest request, ConfigurationResponse response);
    }
}
