/*
 * Collects every configuration key by reflection over the nested catalog types, once and only when
 * first needed, and derives each key's parent sections from it. It also tells which keys hold
 * secret values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Telrario.Common.Configurations.Internals
{
    /// <summary>
    /// The known configuration keys: every constant of the key catalog <see cref="telrario"/>.
    /// </summary>
    public class KeyGenerator
    {
        /// <summary>
        /// Matching ignores case, so a sensitive key spelled in another case still counts as
        /// sensitive.
        /// </summary>
        private static readonly HashSet<string> SensitiveKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            telrario.api.api_key,
            telrario.api.service_key,
            telrario.api.proxy.pass,
        };

        /// <summary>
        /// Lazy runs the reflection walk once, on first use, and is thread-safe by default.
        /// </summary>
        private readonly Lazy<IReadOnlyList<string>> _keys = new Lazy<IReadOnlyList<string>>(() => CollectKeys(typeof(telrario)).ToList());

        public IEnumerable<string> Keys() => _keys.Value;

        /// <summary>
        /// Every section above a key: "agent" and "agent.logger" for "agent.logger.level".
        /// </summary>
        public IEnumerable<string> ParentNodes()
        {
            // For "agent.logger.level" the split gives three parts; Skip(1) leaves two, so indices
            // 0 and 1 join the first one and the first two parts. Distinct removes sections shared
            // by many keys.
            return _keys.Value
                .SelectMany(key => key.Split('.').Skip(1).Select((_, i) => string.Join(".", key.Split('.').Take(i + 1))))
                .Distinct();
        }

        public bool IsSensitive(string key) => SensitiveKeys.Contains(key);

        private static IEnumerable<string> CollectKeys(Type type)
        {
            var constants = type.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => field.IsLiteral && field.FieldType == typeof(string))
                .Select(field => (string)field.GetRawConstantValue());
            // Recursing into public nested types picks up constants at any depth, with each type's
            // own constants before those of its nested types.
            return constants.Concat(type.GetNestedTypes(BindingFlags.Public).SelectMany(CollectKeys));
        }
    }
}
