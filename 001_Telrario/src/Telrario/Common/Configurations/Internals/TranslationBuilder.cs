/*
 * Asks every translator for its spellings of a key and gathers them, each tagged with its
 * translator's dialect, into one Translation.
 */
using System.Collections.Generic;
using System.Linq;
using Telrario.Common.Configurations.Internals.Models;
using Telrario.Common.Configurations.Internals.Translators;

namespace Telrario.Common.Configurations.Internals
{
    /// <inheritdoc />
    public class TranslationBuilder : ITranslationBuilder
    {
        private readonly IEnumerable<ITranslator> _translators;

        public TranslationBuilder(IEnumerable<ITranslator> translators)
        {
            // Copied to a list once, so the injected sequence is enumerated only here and not
            // again on every Build.
            _translators = translators.ToList();
        }

        public Translation Build(string key)
        {
            // A translator may yield none, one or several spellings; one that yields none adds
            // nothing. The order follows the translators' order.
            var dialects = _translators
                .SelectMany(translator => translator.TranslateKey(key).Select(translated => new TranslatedDialect(translator.Dialect, translated)))
                .ToList();
            return new Translation(key, dialects);
        }
    }
}
