/*
 * Resolves configuration keys from a file-backed source, first under every Common-dialect spelling
 * and then under every LegacyCommon spelling, returning the first non-empty value.
 */
using Telrario.Common.Configurations.Internals.Models;
using Telrario.Common.Configurations.Internals.ValueSources;
using Telrario.Common.Logs;
using System.Linq;

namespace Telrario.Common.Configurations.Internals.ValueProviders
{
    public class FileConfigValueProvider : ValueProvider
    {
        private readonly IFileConfigValueSource _source;

        public override int Order => 30;

        public override string FriendlyName => "yaml-config";
        /// <summary>
        /// Reports the file location the source resolved, alongside the friendly name.
        /// </summary>
        public override string FriendlyMetadata => _source.ResolvedFileLocation;

        public FileConfigValueProvider(IFileConfigValueSource source) : base(source)
        {
            _source = source;
        }

        public override ConfigurationResponse HandleRequest(ConfigurationRequest request)
        {
            // Concat keeps Common spellings ahead of legacy ones, so a key present in both forms
            // is answered with its Common value.
            foreach (var translatedDialect in request.GetDialect(KeyDialect.Common).Concat(request.GetDialect(KeyDialect.LegacyCommon)))
            {
                if (_source.TryGetValue(translatedDialect.Key, out var value)
                    && !string.IsNullOrEmpty(value))
                {
                    return Handled(value, translatedDialect);
                }
            }

            return NotFound();
        }
    }
}
