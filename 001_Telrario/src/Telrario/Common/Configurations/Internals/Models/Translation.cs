/*
 * Groups an original key with all of its translated spellings, each tagged with its dialect.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telrario.Common.Configurations.Internals.Models
{
    public class Translation
    {
        public string OriginalKey { get; }

        public IList<TranslatedDialect> TranslatedDialects { get; }

        public Translation(string originalKey, IList<TranslatedDialect> translatedDialects)
        {
            OriginalKey = originalKey;
            TranslatedDialects = translatedDialects;
        }

        public override string ToString()
        {
            // An empty list leaves the text ending at "Translated: ", and a null list throws.
            var translated = TranslatedDialects.Select(dialect => $"{dialect.Key} ({dialect.Dialect})").ToArray();
            return $"Key: {OriginalKey}, Translated: " + string.Join(", ", translated);
        }
    }
}
