/*
 * Answers configuration requests from the internal configuration source, returning the value for
 * the first Common-dialect spelling of the key that the source holds, or not-found when none
 * matches.
 */
using Telrario.Common.Configurations.Internals.Helpers;
using Telrario.Common.Configurations.Internals.Models;
using Telrario.Common.Configurations.Internals.ValueSources;
using System.Diagnostics.CodeAnalysis;

namespace Telrario.Common.Configurations.Internals.ValueProviders
{
    public class InternalValueProvider : ValueProvider
    {
        private readonly InternalConfigValueSource _source;

        public override int Order => 60;

        public override string FriendlyName => "internal";

        public InternalValueProvider(InternalConfigValueSource source) : base(source)
        {
            _source = source;
        }

        public override ConfigurationResponse HandleRequest(ConfigurationRequest request)
        {
            // Translations are tried in the order GetDialect yields them; the first hit ends the
            // search, so later spellings are never looked up.
            foreach (var translatedDialect in request.GetDialect(KeyDialect.Common))
            {
                if (_source.TryGetValue(translatedDialect.Key, out var value))
                {
                    return Handled(value, translatedDialect);
                }
            }

            return NotFound();
        }
    }
}
