/*
 * Reports configuration keys whose values come from providers other than the default and internal
 * value providers. For each key from the shared configuration, it builds translated dialects and
 * requests the value as a string. Keys whose values are unresolved, have no provider or are null
 * are skipped. Sensitive values are masked before each result is yielded lazily.
 */
using Telrario.Common.Configurations.Internals.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrario.Common.Configurations.Internals.Helpers
{
    public class NonDefaultConfigurationReporter
    {
        private readonly IConfiguration _configuration;

        private readonly ITranslationBuilder _translationBuilder;
        
        /// <summary>
        /// Matched case-insensitively, so a key written as "API.Api_Key" is masked too.
        /// </summary>
        private static readonly HashSet<string> SensitiveKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "api.api_key",
            "api.service_key",
            "api.proxy.pass"
        };

        public NonDefaultConfigurationReporter(IConfiguration configuration, ITranslationBuilder translationBuilder)
        {
            _configuration = configuration;
            _translationBuilder = translationBuilder;
        }

        /// <summary>
        /// This is a lazy iterator: nothing is requested until it is enumerated, and each new
        /// enumeration queries the configuration again.
        /// </summary>
        public IEnumerable<DefaultConfigurationReporterResult> GetNonDefaultKeys()
        {
            foreach (var key in _configuration.GetKeys())
            {
                var translation = _translationBuilder.Build(key);
                var request = new ConfigurationRequest(typeof(string), key, translation.TranslatedDialects);
                var configurationValue = _configuration.RequestValue(request, ignoreCache: false); 
                
                if (!configurationValue.Resolved)
                {
                    continue;
                }

                var provider = configurationValue.Provider;

                // A value with no provider, or one from the default or internal providers, is not
                // reported.
                if (provider is null || provider is Telrario.Common.Configurations.Internals.ValueProviders.DefaultValueProvider || provider is Telrario.Common.Configurations.Internals.ValueProviders.InternalValueProvider)
                {
                    continue;
                }
                var response = configurationValue.Response;

                if (response is null || response.Value is null)
                {
                    continue;
                }
                
                // A sensitive key still appears in the report, but "<redacted>" stands in for its
                // value.
                var value = SensitiveKeys.Contains(key) ? "<redacted>" : response.Value;

                // Each result carries the original key, not its translated dialects.
                yield return new DefaultConfigurationReporterResult(key, value, provider.FriendlyName, provider.FriendlyMetadata);
            }
        }
    }
}
