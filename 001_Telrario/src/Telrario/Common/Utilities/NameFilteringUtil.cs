/*
 * Decides whether a name passes wildcard filters whose allowlist and denylist text is read from
 * configuration on every check. CheckName gets each list through GetAndLogFilteringList, which
 * parses and caches entries per distinct configuration text, then tests the entries with IsMatch.
 * A non-empty allowlist takes precedence, and the denylist is then never consulted.
 */
namespace Telrario.Common.Utilities
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    using Telrario.Common.Configurations;

    using NLog;
    using Telrario.Common.Logs;
    using System.Linq;
    using System.Text.RegularExpressions;

    public class NameFilteringUtil : INameFilteringUtil
    {
        private static readonly NLog.ILogger Logger = NLogManager.CreateLogger("NameFilteringUtil");

        /// <summary>
        /// Shared instance returned for every missing or empty list, so callers must not modify it.
        /// </summary>
        private static readonly List<string> EmptyList = new List<string>();

        private readonly IConfiguration _config;
        /// <summary>
        /// Keyed by the raw configuration text, so a changed setting is parsed anew while an
        /// unchanged one reuses its list.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<string>> _parsedValuesCache = new ConcurrentDictionary<string, List<string>>();

        private readonly string _denylistConfigName;

        private readonly string _allowlistConfigName;

        public NameFilteringUtil(IConfiguration config, string denylistConfigName, string allowlistConfigName)
        {
            this._config = config;
            this._denylistConfigName = denylistConfigName;
            this._allowlistConfigName = allowlistConfigName;
        }

        public NameFilteringResult CheckName(string name)
        {
            var allowlist = this.GetAndLogFilteringList(this._allowlistConfigName);

            // An empty allowlist means none is in force, and only then is the denylist applied.
            if (allowlist.Count > 0)
            {
                if (!allowlist.Any(x => IsMatch(x, name)))
                {
                    return NameFilteringResult.NotInAllowlist;
                }

                return NameFilteringResult.Passed;
            }

            var denylist = this.GetAndLogFilteringList(this._denylistConfigName);
            if (denylist.Any(x => IsMatch(x, name)))
            {
                return NameFilteringResult.Denylisted;
            }

            return NameFilteringResult.Passed;
        }

        private List<string> GetAndLogFilteringList(string configName)
        {
            if (string.IsNullOrEmpty(configName))
            {
                return EmptyList;
            }

            var text = this._config.GetStringValue(configName);
            if (text == null)
            {
                return EmptyList;
            }

            if (string.IsNullOrEmpty(text))
            {
                return EmptyList;
            }

            // The factory logs the entries, so logging happens once per distinct text rather than
            // on every check.
            return this._parsedValuesCache.GetOrAdd(text, s =>
            {
                var strings = _config.GetStringArrayValue(configName);
                if (strings.Length == 0)
                {
                    return EmptyList;
                }

                foreach (var phrase in strings)
                {
                    Logger.Info($"Added [{phrase}] from {configName}");
                }

                // Entries are trimmed, so "a, b" yields "a" and "b", though the log above shows
                // them untrimmed.
                return strings.Select(x => x.Trim()).ToList();
            });
        }

        private static bool IsMatch(string nameRegex, string name)
        {
            try
            {
                // Escaping turns each literal * into \*, which becomes .*, so "bot*" gives
                // ^bot.*$, matching "Bot42" case-insensitively but not "mybot".
                nameRegex = "^" + Regex.Escape(nameRegex).Replace("\\*", ".*") + "$";

                var regex = new Regex(nameRegex, RegexOptions.IgnoreCase);

                return regex.Match(name).Success;
            }
            catch (Exception e)
            {
                // Any failure here, such as a null name, is logged and counts as no match.
                Logger.Warn($"Could not check if {name} matched {nameRegex}.  Please check that the pattern is valid." +
                            $"  Error: {e}");

                return false;
            }
        }
    }
}
