/*
 * Turns a dotted configuration key into the environment variable names it may be read from, using
 * the changed-key map to also produce the name of the key's older, moved form.
 */
using System.Collections.Generic;
using Telrario.Common.Configurations.Internals.Models;

namespace Telrario.Common.Configurations.Internals.Translators
{
    public class EnvironmentalTranslator : ITranslator
    {
        private readonly IChangedKeyMap _changedKeyMap;

        public KeyDialect Dialect => KeyDialect.Environment;

        public EnvironmentalTranslator(IChangedKeyMap changedKeyMap)
        {
            _changedKeyMap = changedKeyMap;
        }

        public IEnumerable<string> TranslateKey(string originalKey)
        {
            // Yielded first so callers trying names in order prefer it; because this is an
            // iterator, the map is queried only if enumeration continues past it.
            yield return CreateEnvKey(originalKey);

            if (_changedKeyMap.TryGetMovedKey(originalKey, out string oldKey))
            {
                yield return CreateEnvKey(oldKey);
            }
        }

        private static string CreateEnvKey(string name)
        {
            // Dots become double underscores and the name is upper-cased, so "agent.logger.level"
            // becomes "TELRARIO__AGENT__LOGGER__LEVEL".
            return $"TELRARIO__{name.Replace(".", "__").ToUpperInvariant()}";
        }

    }
}
