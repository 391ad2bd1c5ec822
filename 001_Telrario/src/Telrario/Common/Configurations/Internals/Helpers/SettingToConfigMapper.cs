/*
 * Turns configuration key names into string values read from settings objects sent by TeamServer.
 * TryGetServerSettingForConfigKey reads feature flags, syslog, inventory and log level values from
 * a Features object. GetAppSettingForConfigKey reads the disabled rule list and per-rule
 * protection modes from AppCreationSettings, using GetListAsString for the list and
 * TryGetValueForRuleMode, which scans the rules through TryGetRuleMode. The public-facing methods
 * return false with a null value when the key is unknown or the section holding it is absent. The
 * only shared state is the static logger.
 */
using System;
using System.Collections.Generic;
using Telrario.Common.Configurations.Internals.Helpers;
using Telrario.Common.Logs;
using Telrario.Common.TeamServerMessages.AppCreate;
using Telrario.Common.TeamServerMessages.Protect;
using Telrario.Common.TeamServerMessages.ServerStartup;
using NLog;

namespace Telrario.Common.Configurations.Internals.Helpers
{
    /// <summary>
    /// Some configuration values do not exist within the base config classes.
    /// This class manages how to find and extract those values.
    /// </summary>
    internal static class SettingToConfigMapper
    {
        /// <summary>
        /// Only TryGetRuleMode writes to this logger, at debug level, when a requested rule has no
        /// entry.
        /// </summary>
        private static readonly ILogger Logger = NLogManager.CreateLogger("SettingToConfigMapper");

        /// <summary>
        /// Uses the config setting name to find the setting within the provided <see cref="Features"/> object.
        /// </summary>
        internal static bool TryGetServerSettingForConfigKey(
            string name,
            Features features,
            out string value
        )
        {
            // Keys match exactly, because a C# switch on a string compares ordinally and is
            // case-sensitive, so "Assess.Enable" falls to the default case. features must not be
            // null: every case dereferences it before any null-conditional applies.
            switch (name)
            {
                #region Assess

                case "assess.enable":
                    // If Assess is null, the ?. skips the rest of the chain, including ToString,
                    // and value becomes null. The text is whatever the property's ToString
                    // produces, with no change to case.
                    value = features
                        .Assess
                        ?.Enabled.ToString();
                    break;
                case "assess.stacktraces":
                    value = features
                        .Assess
                        ?.Stacktraces.ToString();
                    break;
                //sampling settings
                case "assess.sampling.enable":
                    // A null at either level, Assess or Sampling, makes value null and the method
                    // return false.
                    value = features
                        .Assess
                        ?.Sampling
                        ?.Enabled.ToString();
                    break;
                case "assess.sampling.baseline":
                    value = features
                        .Assess
                        ?.Sampling
                        ?.Baseline.ToString();
                    break;
                case "assess.sampling.request_frequency":
                    value = features
                        .Assess
                        ?.Sampling
                        ?.Frequency.ToString();
                    break;
                case "assess.sampling.window_ms":
                    value = features
                        .Assess
                        ?.Sampling
                        ?.Window.ToString();
                    break;

                #endregion

                #region Protect

                case "protect.enable":
                    value = features
                        .Protect
                        ?.Enabled.ToString();
                    break;
                case "protect.rules.bot-blocker.enable":
                    // BotBlocker is read straight from Protect and turned into text, like the
                    // other flags in this group.
                    value = features
                        .Protect
                        ?.BotBlocker.ToString();
                    break;
                //syslog settings
                case "agent.security_logger.syslog.enable":
                    // The syslog keys sit under "agent.security_logger" but read from the
                    // ProtectSyslog section inside Protect. Either level being null gives null.
                    value = features
                        .Protect
                        ?.ProtectSyslog
                        ?.SyslogEnabled.ToString();
                    break;
                case "agent.security_logger.syslog.facility":
                    value = features
                        .Protect
                        ?.ProtectSyslog
                        ?.SyslogFacilityCode.ToString();
                    break;
                case "agent.security_logger.syslog.ip":
                    // The address is already a string, so it is not passed through ToString. A
                    // null address returns false even when both sections exist.
                    value = features
                        .Protect
                        ?.ProtectSyslog
                        ?.SyslogIpAddress;
                    break;
                case "agent.security_logger.syslog.port":
                    value = features
                        .Protect
                        ?.ProtectSyslog
                        ?.SyslogPortNumber.ToString();
                    break;
                case "agent.security_logger.syslog.severity_blocked":
                    value = features
                        .Protect
                        ?.ProtectSyslog
                        ?.SyslogSeverityBlocked.ToString();
                    break;
                case "agent.security_logger.syslog.severity_blocked_perimeter":
                    value = features
                        .Protect
                        ?.ProtectSyslog
                        ?.SyslogSeverityBlockedPerimeter.ToString();
                    break;
                case "agent.security_logger.syslog.severity_exploited":
                    value = features
                        .Protect
                        ?.ProtectSyslog
                        ?.SyslogSeverityExploited.ToString();
                    break;
                case "agent.security_logger.syslog.severity_probed":
                    value = features
                        .Protect
                        ?.ProtectSyslog
                        ?.SyslogSeverityProbed.ToString();
                    break;
                case "agent.security_logger.syslog.severity_suspicious":
                    value = features
                        .Protect
                        ?.ProtectSyslog
                        ?.SyslogSeveritySuspicious.ToString();
                    break;
                case "agent.security_logger.syslog.connection_type":
                    value = features
                        .Protect
                        ?.ProtectSyslog
                        ?.SyslogConnectionType.ToString();
                    break;

                #endregion

                #region Inventory

                case "inventory.enable":
                    // Only Inventory is null-checked. A null Inventory skips both Activity and
                    // ToString.
                    value = features
                        .Inventory
                        ?.Activity
                        .ToString();
                    break;
                case "inventory.inspect_database":
                    value = features
                        .Inventory
                        ?.MonitorDb
                        .ToString();
                    break;
                case "inventory.inspect_ldap":
                    value = features
                        .Inventory
                        ?.MonitorLdap
                        .ToString();
                    break;
                case "inventory.inspect_web_calls":
                    value = features
                        .Inventory
                        ?.MonitorWebCalls
                        .ToString();
                    break;

                #endregion

                #region Agent

                case "agent.logger.level":
                    // There is no null-conditional here, so whether this key yields a value
                    // depends only on what LogLevel.ToString returns.
                    value = features
                        .LogLevel
                        .ToString();
                    break;

                #endregion

                default:
                    // An unknown key ends with a null value, so it returns false like a key whose
                    // section is missing.
                    value = null;
                    break;
            }

            // Success is judged only by a non-null result, so an empty string from ToString still
            // counts as found.
            return value != null;
        }

        /// <summary>
        /// Uses the config setting name to find the setting withing the provided <see cref="AppCreationSettings"/> object.
        /// </summary>
        internal static bool GetAppSettingForConfigKey(
            string name,
            AppCreationSettings settings,
            out string value
        )
        {
            // Unlike the method above, each case returns directly. settings must not be null,
            // because both the list case and the rule-mode helper dereference it.
            switch (name)
            {
                #region Assess

                case "assess.disabled_rules":
                    // The rule names are joined with commas, for example ["a","b"] gives "a,b". A
                    // present but empty list gives "" and true.
                    return GetListAsString(settings.Assess?.DisabledRules, out value);

                //rule modes
                case "protect.rules.cmd-injection.mode":
                    // Each rule-mode key passes the rule id taken from between "protect.rules."
                    // and ".mode". For example, "protect.rules.sql-injection.mode" looks up id
                    // "sql-injection".
                    return TryGetValueForRuleMode(settings, "cmd-injection", out value);

                case "protect.rules.cmd-injection-command-backdoors.mode":
                    return TryGetValueForRuleMode(settings, "cmd-injection-command-backdoors", out value);

                case "protect.rules.cmd-injection-semantic-chained-commands.mode":
                    return TryGetValueForRuleMode(settings, "cmd-injection-semantic-chained-commands", out value);

                case "protect.rules.cmd-injection-semantic-dangerous-paths.mode":
                    return TryGetValueForRuleMode(settings, "cmd-injection-semantic-dangerous-paths", out value);

                case "protect.rules.method-tampering.mode":
                    return TryGetValueForRuleMode(settings, "method-tampering", out value);

                case "protect.rules.sql-injection.mode":
                    return TryGetValueForRuleMode(settings, "sql-injection", out value);

                case "protect.rules.sql-injection-semantic-chaining.mode":
                    return TryGetValueForRuleMode(settings, "sql-injection-semantic-chaining", out value);

                case "protect.rules.sql-injection-semantic-dangerous-functions.mode":
                    return TryGetValueForRuleMode(settings, "sql-injection-semantic-dangerous-functions", out value);

                case "protect.rules.sql-injection-semantic-suspicious-unions.mode":
                    return TryGetValueForRuleMode(settings, "sql-injection-semantic-suspicious-unions", out value);

                case "protect.rules.sql-injection-semantic-tautologies.mode":
                    return TryGetValueForRuleMode(settings, "sql-injection-semantic-tautologies", out value);

                case "protect.rules.path-traversal.mode":
                    return TryGetValueForRuleMode(settings, "path-traversal", out value);

                case "protect.rules.path-traversal-semantic-file-security-bypass.mode":
                    return TryGetValueForRuleMode(settings, "path-traversal-semantic-file-security-bypass", out value);

                case "protect.rules.reflected-xss.mode":
                    return TryGetValueForRuleMode(settings, "reflected-xss", out value);

                case "protect.rules.untrusted-deserialization.mode":
                    return TryGetValueForRuleMode(settings, "untrusted-deserialization", out value);

                case "protect.rules.xxe.mode":
                    return TryGetValueForRuleMode(settings, "xxe", out value);

                case "protect.rules.unsafe-file-upload.mode":
                    return TryGetValueForRuleMode(settings, "unsafe-file-upload", out value);

                #endregion

                // Keys not listed here, including every server-feature key, return false.
                default:
                    value = null;
                    return false;
            }
        }

        private static bool GetListAsString(
            List<string> list,
            out string value
        )
        {
            // A null list means the setting was not sent, which differs from an empty list that
            // yields "".
            if (list is null)
            {
                value = null;
                return false;
            }

            // String.Join writes null elements as empty text, so ["x", null, "y"] gives "x,,y".
            value = String.Join(",", list.ToArray());

            return true;
        }

        /// <summary>
        /// Uses a rule id to search for the rule's setting value within the <see cref="AppCreationSettings"/>.
        /// </summary>
        private static bool TryGetValueForRuleMode(
            AppCreationSettings settings,
            string ruleId,
            out string value
        )
        {
            // A missing Protect section returns false without logging. Only a rules scan that
            // finds no match is logged.
            if (!(settings.Protect is null))
            {
                if (TryGetRuleMode(
                    settings.Protect.ProtectionRules,
                    ruleId,
                    out var mode
                ))
                {
                    // A matching rule whose Mode is null is treated as unset, and false is
                    // returned.
                    if (!(mode is null))
                    {
                        // The text is the ToString of the mode, for example "BLOCK_AT_PERIMETER"
                        // when BlockAtEntry was set.
                        value = mode.Value.ToString();

                        return true;
                    }
                }
            }

            value = null;

            return false;
        }

        /// <summary>
        /// Populates an out parameter with the ProtectionMode that corresponds with the provided rule id.
        /// </summary>
        /// <returns>True if populated, false otherwise</returns>
        private static bool TryGetRuleMode(
            IList<ProtectionRule> rules,
            string ruleId,
            out ProtectionMode? mode
        )
        {
            // A null rules list is treated the same as no match: it goes to the debug log and
            // returns false.
            if (!(rules is null))
            {
                int ruleIndex = 0;
                // This is a linear scan. The first rule whose Id equals ruleId wins, and any later
                // duplicates are ignored.
                while (ruleIndex < rules.Count)
                {
                    var protectionRule = rules[ruleIndex];
                    // The string == operator compares ordinally and is case-sensitive, so ids must
                    // match exactly.
                    if (protectionRule.Id == ruleId)
                    {
                        // BlockAtEntry takes priority over Mode. A rule with BlockAtEntry true
                        // reports BLOCK_AT_PERIMETER whatever Mode holds.
                        if (protectionRule.BlockAtEntry)
                        {
                            mode = ProtectionMode.BLOCK_AT_PERIMETER;
                            return true;
                        }
                        else
                        {
                            // Mode may itself be null. This still returns true, and
                            // TryGetValueForRuleMode then rejects the null.
                            mode = protectionRule.Mode;
                            return true;
                        }
                    }

                    ruleIndex += 1;
                }
            }

            // The message is built inside a lambda, so the string joining runs only if the logger
            // calls it.
            Logger.Debug(() => "Rule does not have mode specified by TeamServer: " + ruleId);

            mode = null;
            return false;
        }
    }
}
