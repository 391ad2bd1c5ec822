/*
 * Contract for one configuration provider: it answers requests and exposes its value source,
 * display strings and the Order key the provider container sorts by.
 */
using Telrario.Common.Configurations.Internals.Models;
using Telrario.Common.Configurations.Internals.ValueSources;

namespace Telrario.Common.Configurations.Internals.ValueProviders
{
    public interface IValueProvider
    {
        int Order { get; }

        string FriendlyName { get; }

        string FriendlyMetadata { get; }

        IValueSource Source { get; }

        ConfigurationResponse HandleRequest(ConfigurationRequest request);
    }
}
