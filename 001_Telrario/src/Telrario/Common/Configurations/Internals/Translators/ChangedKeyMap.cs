using System.Collections.Generic;
using System.Linq;

namespace Telrario.Common.Configurations.Internals.Translators
{
    /// <inheritdoc />
    public class ChangedKeyMap : IChangedKeyMap
    {
        /// <summary>
        /// Deprecated key to current key. No renamed key is known in this tree, so the map is empty.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> OldToCurrent = new Dictionary<string, string>();

        private static readonly IReadOnlyDictionary<string, string> CurrentToOld = OldToCurrent.ToDictionary(x => x.Value, x => x.Key);

        public bool TryGetMovedKey(string currentKey, out string oldKey) => CurrentToOld.TryGetValue(currentKey, out oldKey);

        public bool TryGetCurrentKey(string oldKey, out string currentKey) => OldToCurrent.TryGetValue(oldKey, out currentKey);
    }
}
