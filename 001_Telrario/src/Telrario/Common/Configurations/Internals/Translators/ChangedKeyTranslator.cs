using System.Collections.Generic;

namespace Telrario.Common.Configurations.Internals.Translators
{
    /// <summary>
    /// The deprecated name of a renamed key, so a file still using it is read.
    /// </summary>
    public class ChangedKeyTranslator : ITranslator
    {
        private readonly IChangedKeyMap _changedKeyMap;

        public KeyDialect Dialect => KeyDialect.LegacyCommon;

        public ChangedKeyTranslator(IChangedKeyMap changedKeyMap)
        {
            _changedKeyMap = changedKeyMap;
        }

        public IEnumerable<string> TranslateKey(string originalKey)
        {
            if (_changedKeyMap.TryGetMovedKey(originalKey, out var oldKey))
            {
                yield return oldKey;
            }
        }
    }
}
