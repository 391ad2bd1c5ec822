/*
 * Answers a configuration request from a defaults source: each Common-dialect translation of the
 * requested key is tried in order, and the first one the source holds wins; otherwise a not-found
 * response is returned.
 */
using Telrario.Common.Configurations.Internals.Helpers;
using Telrario.Common.Configurations.Internals.Models;
using Telrario.Common.Configurations.Internals.ValueSources;
using Telrario.Common.Logs;
using Telrario.Common.TeamServerMessages.ServerStartup;
using System.Diagnostics.CodeAnalysis;

namespace Telrario.Common.Configurations.Internals.ValueProviders
{
    public class DefaultValueProvider : ValueProvider
    {
        private readonly DefaultValueSource _source;

        /// <summary>
        /// 1000 is the largest Order among the providers shown here.
        /// </summary>
        public override int Order => 1000;
        public override string FriendlyName => "defaults";

        public DefaultValueProvider(DefaultValueSource source) : base(source)
        {
            _source = source;
        }

        public override ConfigurationResponse HandleRequest(ConfigurationRequest request)
        {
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
