/*
 * Serves values read from the override file, matching on Common-dialect spellings of the requested
 * key and returning the first one the source holds.
 */
using Telrario.Common.Configurations.Internals.Models;
using Telrario.Common.Configurations.Internals.ValueSources;
using System.Diagnostics.CodeAnalysis;

namespace Telrario.Common.Configurations.Internals.ValueProviders
{
    public class OverrideFileValueProvider : ValueProvider
    {
        private readonly IOverrideFileValueSource _source;

        /// <summary>
        /// Order 0 is the smallest among the providers shown here.
        /// </summary>
        public override int Order => 0;

        public override string FriendlyName => "override-file";

        public OverrideFileValueProvider(IOverrideFileValueSource source) : base(source)
        {
            _source = source;
        }

        public override ConfigurationResponse HandleRequest(ConfigurationRequest request)
        {
            foreach (var translatedDialect in request.GetDialect(KeyDialect.Common))
            {
                // OverrideFileValueSource already treats empty values as missing, so only
                // non-empty values reach Handled.
                if (_source.TryGetValue(translatedDialect.Key, out var value))
                {
                    return Handled(value, translatedDialect);
                }
            }

            return NotFound();
        }
    }
}
