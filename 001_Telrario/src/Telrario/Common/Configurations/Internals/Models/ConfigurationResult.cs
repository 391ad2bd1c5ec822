/*
 * Pairs a request with its outcome: the converted value and, when resolved, the response and
 * provider that supplied it. The private constructor makes the two factories the only way to build
 * one.
 */
using Telrario.Common.Configurations.Internals.ValueProviders;

namespace Telrario.Common.Configurations.Internals.Models
{
    public class ConfigurationResult
    {
        public ConfigurationRequest Request { get; }
        public ConfigurationResponse Response { get; }
        public IValueProvider Provider { get; }

        public object FormattedValue { get; }
        
        public bool Resolved { get; }
        
        private ConfigurationResult(ConfigurationRequest request, ConfigurationResponse response, IValueProvider provider, object formattedValue, bool resolved)
        {
            Request = request;
            Response = response;
            Provider = provider;
            FormattedValue = formattedValue;
            Resolved = resolved;
        }

        /// <summary>
        /// This is a plain cast. It throws InvalidCastException when T does not match the stored
        /// object, and NullReferenceException when a null value is cast to a non-nullable value
        /// type.
        /// </summary>
        public T GetFormattedValue<T>() => (T) FormattedValue;

        public override string ToString() => $"{Request}, Resolved: {Resolved}";

        public static ConfigurationResult Handled(object formattedValue, ConfigurationRequest request, ConfigurationResponse response, IValueProvider provider) => new ConfigurationResult(request, response, provider, formattedValue, true);
        
        /// <summary>
        /// Response and Provider stay null here, so check Resolved before reading them. Whatever
        /// formattedValue is passed is still stored.
        /// </summary>
        public static ConfigurationResult Unhandled(object formattedValue, ConfigurationRequest request) => new ConfigurationResult(request, null, null, formattedValue, false);
    }
}
