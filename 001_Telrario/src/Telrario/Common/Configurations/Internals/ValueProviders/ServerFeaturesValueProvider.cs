/*
 * Answers configuration requests from server-sent feature settings, looking up each Common-dialect
 * spelling of the key in the server-features source and returning the first match.
 */
using Telrario.Common.Configurations.Internals.Models;
using Telrario.Common.Configurations.Internals.ValueSources;
using Telrario.Common.Configurations.Internals.Helpers;
using System.Diagnostics.CodeAnalysis;

namespace Telrario.Common.Configurations.Internals.ValueProviders
{
    public class ServerFeaturesValueProvider : ValueProvider
    {
        private readonly IServerFeaturesValueSource _source;

        /// <summary>
        /// Order 51 sits just after the team-server provider's 50.
        /// </summary>
        public override int Order => 51;

        public override string FriendlyName => "server-features";

        public ServerFeaturesValueProvider(IServerFeaturesValueSource source) : base(source)
        {
            _source = source;
        }

        public override ConfigurationResponse HandleRequest(ConfigurationRequest request)
        {
            foreach (var translatedDialect in request.GetDialect(KeyDialect.Common))
            {
                // The source reads its current features on every call, so a request made before
                // any update finds nothing.
                if (_source.TryGetValue(translatedDialect.Key, out var value))
                {
                    return Handled(value, translatedDialect);
                }
            }

            return NotFound();
        }
    }
}
