/*
 * Holds built-in default settings as strings under dotted key names, all written in the
 * constructor. Intervals are turned from TimeSpan values into whole milliseconds, and flags are
 * written with bool.ToString(). One key is added only on older framework quirks versions.
 * AddSettings lets callers add or overwrite entries, and TryGetValue reads from the same
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Telrario.Common.Configurations.Internals.Helpers;

namespace Telrario.Common.Configurations.Internals.ValueSources
{
    /// <summary>
    /// Responsible for providing the default constant internal settings related to Secret.
    /// </summary>
    public class InternalConfigValueSource : ValueSource
    {
        /// <summary>
        /// Public and mutable; the last write to a key wins, whether it comes from the constructor
        /// or from AddSettings.
        /// </summary>
        public Dictionary<string, string> Values { get; }

        public InternalConfigValueSource(FrameworkQuirksVersionHelper frameworkQuirksVersionHelper)
        {
            Values = new Dictionary<string, string>();

            Values["server.name"] = Environment.MachineName;
            Values["agent.dotnet.secret.instrumentation_container_class"] = "Telrario.InstrumentationContainer";

            // activity constants
            Values["agent.polling.app_activity_ms"] = ((int)TimeSpan.FromSeconds(30).TotalMilliseconds).ToString();
            // Worked values: 30 seconds gives "30000", 5 minutes gives "300000", and 60 seconds
            // gives "60000".
            Values["agent.polling.app_update_ms"] = ((int)TimeSpan.FromMinutes(5).TotalMilliseconds).ToString();
            Values["agent.polling.server_activity_ms"] = ((int)TimeSpan.FromSeconds(60).TotalMilliseconds).ToString();

            // Lower these protection SPS so we aren't wasting resources trying to send a
            // whole bunch of samples over the background thread only to have them rejected
            Values["protect.samples.blocked"] = "25";
            Values["protect.samples.blocked_at_perimeter"] = "25";
            Values["protect.samples.exploited"] = "100";
            Values["protect.samples.probed"] = "50";
            Values["protect.samples.suspicious"] = "100";

            // Set vulnerability cache interval by 5 minutes and purge every 30 seconds simultaneously
            // so that we don't send vulnerabilities unnecessarily after route coverage already reported it.
            Values["assess.cache.vulnerability_cache_retain_ms"] = "300_000";
            Values["assess.cache.vulnerability_cache_purge_ms"] = "30_000";

            // Enabled assess stuff
            Values["assess.cache.enable_stacktrace_cache"] = true.ToString();
            Values["assess.enable_control_detection"] = true.ToString();
            Values["assess.enable_scan_headers"] = true.ToString();
            Values["assess.enable_scan_response"] = true.ToString();

            // Route Coverage
            Values["agent.route_coverage.enable"] = true.ToString();

            // inventory
            Values["inventory.inspect_database"] = true.ToString();
            Values["inventory.inspect_ldap"] = true.ToString();
            Values["inventory.inspect_web_calls"] = true.ToString();

            // Secret
            Values["agent.dotnet.secret.debug_delegate_workaround"] = false.ToString();
            Values["agent.dotnet.debug.log_current_culture"] = false.ToString();
            Values["agent.dotnet.debug.log_method_sigs"] = false.ToString();
            Values["agent.dotnet.debug.log_modified_il"] = false.ToString();
            Values["agent.dotnet.debug.log_discovered_routes"] = false.ToString();
            Values["agent.dotnet.debug.transform_deny_list"] = "";

            Values["agent.dotnet.secret.is_unit_test_context"] = false.ToString();
            Values["agent.dotnet.secret.protect_enable_custom_searchers"] = true.ToString();
            // new TimeSpan(0, 0, 30) is hours, minutes and seconds, so it gives "30000"; (0, 1, 0)
            // gives "60000" and (0, 0, 10) gives "10000".
            Values["agent.dotnet.secret.library_activity_interval_ms"] = ((int)new TimeSpan(0, 0, 30).TotalMilliseconds).ToString();
            Values["agent.dotnet.secret.potential_controls_interval_ms"] = ((int)new TimeSpan(0, 1, 0).TotalMilliseconds).ToString();
            Values["agent.dotnet.secret.remote_status_interval_ms"] = ((int)new TimeSpan(0, 0, 10).TotalMilliseconds).ToString();
            Values["agent.dotnet.secret.should_connect"] = true.ToString();
            Values["agent.dotnet.secret.log_agent_insights"] = false.ToString();
            Values["agent.dotnet.secret.log_detailed_findings"] = false.ToString();
            Values["agent.dotnet.secret.finding_header"] = false.ToString();

            if (frameworkQuirksVersionHelper.TryGetQuirksVersion(out var version))
            {
                // Example: quirks version 4.6.2 adds the key with "True"; 4.7 or later, or no
                // version found, leaves the key absent, so TryGetValue returns false for it.
                if (version < new Version(4, 7))
                {
                    Values["agent.dotnet.enable_http_client_app_domain_isolation"] = true.ToString();
                }
            }

            Values["api.certificate.ignore_cert_errors"] = "false";

            // Called only after every default is written, so the base initialization sees the
            // complete set.
            base.Initialize();
        }

        /// <summary>
        /// Overwrites matching keys and adds new ones, then raises OnSourceChanged once for the
        /// whole batch, even when configValues is empty.
        /// </summary>
        public void AddSettings(Dictionary<string, string> configValues)
        {
            foreach (var key in configValues.Keys)
            {
                Values[key] = configValues[key];
            }
            
            OnSourceChanged();
        }

        public bool TryGetValue(string key, [NotNullWhen(true)] out string? value)
        {
            // Plain dictionary lookup; unlike the file source, a key stored with any string value
            // counts as found.
            return Values.TryGetValue(key, out value);
        }


    }
}
