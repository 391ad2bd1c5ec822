/*
 * Translates a configuration key from the common dotted form, such as "application.name", into its
 * legacy system-configuration key. Keys outside the fixed nine-entry table translate to nothing.
 */
using Telrario.Common.Configurations.Internals.Models;
using System.Collections.Generic;

namespace Telrario.Common.Configurations.Internals.Translators
{
    public class ApplicationSpecificConfigTranslator : ITranslator
    {
        private static class LegacyConstants
        {
            private const string APP_NAME_KEY = "Telrario.AppName";
            private const string APP_VERSION_KEY = "Telrario.AppVersion";
            private const string APP_GROUP = "Telrario.AppGroup";
            private const string APP_TAGS = "Telrario.AppTags";
            private const string APP_LIB_TAGS = "Telrario.LibraryTags";
            private const string APP_FINDING_TAGS = "Telrario.FindingTags";
            private const string APP_METADATA = "Telrario.Metadata";
            private const string APP_SESSION_ID = "Telrario.SessionId";
            private const string APP_SESSION_METADATA = "Telrario.SessionMetadata";

            /// <summary>
            /// Lookups use the dictionary's default ordinal, case-sensitive comparison, so
            /// "Application.Name" finds no entry.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, string> CommonToLegacyMapping = new Dictionary<string, string>
            {
                { "application.name", APP_NAME_KEY},
                { "application.version", APP_VERSION_KEY},
                { "application.group", APP_GROUP},
                { "application.tags", APP_TAGS},
                { "inventory.tags", APP_LIB_TAGS},
                { "assess.tags", APP_FINDING_TAGS},
                { "application.metadata", APP_METADATA},
                { "application.session_id", APP_SESSION_ID},
                { "application.session_metadata", APP_SESSION_METADATA},
            };
        }

        public KeyDialect Dialect => KeyDialect.LegacySystemConfiguration;

        /// <summary>
        /// Returns a sequence of zero or one key rather than a single value. Because this is an
        /// iterator, the lookup runs only when the result is enumerated; for example,
        /// "inventory.tags" yields just "Telrario.LibraryTags".
        /// </summary>
        public IEnumerable<string> TranslateKey(string originalKey)
        {
            if (!LegacyConstants.CommonToLegacyMapping.TryGetValue(originalKey, out var translatedKey))
            {
                // An unknown key produces an empty sequence, not null or an exception.
                yield break;
            }

            yield return translatedKey;
        }
    }
}
