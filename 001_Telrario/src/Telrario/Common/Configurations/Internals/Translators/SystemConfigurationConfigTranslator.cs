/*
 * Supplies the SystemConfiguration dialect's spelling of a key by prefixing it with "telrario.".
 * Unlike the environment translator, it consults no moved-key map.
 */
using System.Collections.Generic;
using Telrario.Common.Configurations.Internals.Models;

namespace Telrario.Common.Configurations.Internals.Translators
{
    public class SystemConfigurationConfigTranslator : ITranslator
    {
        public KeyDialect Dialect => KeyDialect.SystemConfiguration;

        public IEnumerable<string> TranslateKey(string originalKey)
        {
            // Yields exactly one candidate, for example "telrario.agent.logger.level".
            yield return $"telrario.{originalKey}";
        }
    }
}
