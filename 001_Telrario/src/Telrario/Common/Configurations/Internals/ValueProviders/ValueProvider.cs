/*
 * Base for configuration providers: subclasses supply an Order, a name and a lookup, and build
 * their answers through Handled or NotFound, so every response names the provider type that
 * produced it.
 */
using Telrario.Common.Configurations.Internals.Helpers;
using Telrario.Common.Configurations.Internals.Models;
using Telrario.Common.Configurations.Internals.ValueSources;

namespace Telrario.Common.Configurations.Internals.ValueProviders
{
    public abstract class ValueProvider : IValueProvider
    {
        public abstract int Order { get; }
        public abstract string FriendlyName { get; }
        public abstract ConfigurationResponse HandleRequest(ConfigurationRequest request);
        public virtual string FriendlyMetadata { get; }
        public IValueSource Source { get; }

        /// <summary>
        /// Used by providers without a backing source; Source then stays null.
        /// </summary>
        protected ValueProvider()
        {
        }

        protected ValueProvider(IValueSource source)
        {
            Source = source;
        }

        protected ConfigurationResponse Handled(string value, TranslatedDialect translatedDialect)
        {
            // A handled response also records which translated key and dialect matched.
            return new ConfigurationResponse(isHandled: true, value, GetType(), translatedDialect.Key, translatedDialect.Dialect);
        }

        protected ConfigurationResponse NotFound()
        {
            return new ConfigurationResponse(isHandled: false, value: null, GetType());
        }
    }
}
