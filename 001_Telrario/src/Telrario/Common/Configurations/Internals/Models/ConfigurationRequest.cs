/*
 * Bundles one configuration lookup: the key as requested, the type its value should take, and that
 * key's translations into the various dialects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrario.Common.Configurations.Internals.Models
{
    public class ConfigurationRequest
    {
        public Type RequestedFormat { get; set; }
        public string OriginalKey { get; set; }

        public IList<TranslatedDialect> Translations { get; set; }

        public ConfigurationRequest(Type requestedFormat, string originalKey, IList<TranslatedDialect> translations)
        {
            RequestedFormat = requestedFormat;
            OriginalKey = originalKey;
            Translations = translations;
        }

        /// <summary>
        /// Filtering is deferred until enumeration, so later additions to the Translations list are
        /// seen; a dialect with no entries yields an empty sequence.
        /// </summary>
        public IEnumerable<TranslatedDialect> GetDialect(KeyDialect dialect) => Translations.Where(x => x.Dialect == dialect);

        public override string ToString()
        {
            return $"{OriginalKey} ({RequestedFormat})";
        }
    }
}
