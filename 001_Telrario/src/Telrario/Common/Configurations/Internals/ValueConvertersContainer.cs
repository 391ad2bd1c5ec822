/*
 * Converts a setting's raw text to a string, string array, bool, int or enum. It returns false
 * where the text does not fit the type or where the type is none of these.
 */
using System;
using System.Globalization;
using System.Linq;
using Telrario.Common.TeamServerMessages.AppCreate;
using Telrario.Common.Utilities;

namespace Telrario.Common.Configurations.Internals
{
    /// <inheritdoc />
    public class ValueConvertersContainer : IValueConvertersContainer
    {
        public bool TryConvert(Type type, string value, out object result)
        {
            result = null;
            // With null there is no text to convert, unlike an empty string, so every type fails.
            if (value == null)
            {
                return false;
            }

            // Strings keep their surrounding whitespace; every other type is trimmed first.
            if (type == typeof(string))
            {
                result = value;
                return true;
            }

            var text = value.Trim();
            // Items are trimmed and empty ones dropped: " a, ,b " gives ["a","b"]. An empty text
            // gives an empty array and still succeeds.
            if (type == typeof(string[]))
            {
                // Comma-separated lists; a YAML sequence arrives joined with commas.
                result = StringSplitUtil.Split(text, StringSplitUtil.CommaSeparator).Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
                return true;
            }

            if (type == typeof(bool))
            {
                // Accepts "True"/"False" as bool.ToString stores them, and "true"/"false".
                var parsed = bool.TryParse(text, out var flag);
                // When parsing fails, flag is false, so result holds false while the method
                // returns false.
                result = flag;
                return parsed;
            }

            if (type == typeof(int))
            {
                // Digit separators are allowed: "300_000" is 300000.
                var parsed = int.TryParse(text.Replace("_", string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number);
                // A value out of int range, such as "3_000_000_000", fails to parse; result then
                // holds 0.
                result = number;
                return parsed;
            }

            if (type.IsEnum)
            {
                return TryConvertEnum(type, text, out result);
            }

            // Any other type, such as long or double, is not converted.
            return false;
        }

        /// <summary>
        /// Value types get their zero value (false, 0, or the enum value 0); reference types,
        /// string[] included, get null.
        /// </summary>
        public object GetDefaultValue(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

        private static bool TryConvertEnum(Type type, string text, out object result)
        {
            // Rule modes are written "monitor" and "block" in the configuration.
            if (type == typeof(ProtectionMode))
            {
                // "monitor" is rewritten to the member name before parsing, so both "monitor" and
                // "MONITORING" are accepted.
                if (text.Equals("monitor", StringComparison.OrdinalIgnoreCase)) text = nameof(ProtectionMode.MONITORING);
                else if (text.Equals("block", StringComparison.OrdinalIgnoreCase)) text = nameof(ProtectionMode.BLOCKING);
            }

            result = null;
            // Names only (case-insensitive, comma-joined for flag enums); a bare number is not a valid name.
            if (text.Length == 0 || char.IsDigit(text[0]) || text[0] == '-')
            {
                // Empty text, including a value that held only whitespace before trimming, also
                // fails here.
                return false;
            }

            try
            {
                // ignoreCase is true, so "minimal" parses to AssessEventDetail.Minimal.
                result = Enum.Parse(type, text, true);
                return true;
            }
            catch (ArgumentException)
            {
                // Enum.Parse throws ArgumentException for an unknown name; here that becomes false
                // with a null result.
                return false;
            }
        }
    }
}
