using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Telrario.Common.Configurations.Internals.Helpers;

namespace Telrario.Common.Configurations.Internals.ValueSources
{
	/// <summary>
	/// Provides values stored within the .NET Agent as configuration
	/// </summary>
	public class InternalConfigValueSource : ValueSource
	{
		/// <summary>
		/// Built-in defaults. Entries may be overwritten by AddSettings, and nothing here removes
		/// one.
		/// </summary>
		public Dictionary<string, string> Values { get; }

		public InternalConfigValueSource(FrameworkQuirksVersionHelper frameworkQuirksVersionHelper)
		{
			// Every value is stored as a string. Booleans use bool.ToString, giving "True" or
			// "False", so readers must parse them case-insensitively.
			Values = new Dictionary<string, string>();

			#region Public Keys

			//Server
			Values["server.name"] = Environment.MachineName;

			//Agent
			Values["agent.polling.server_activity_ms"] = ((int) TimeSpan.FromSeconds(60).TotalMilliseconds).ToString();
			// Durations are written as whole milliseconds. For example, 30 seconds becomes "30000"
			// and 5 minutes becomes "300000".
			Values["agent.polling.app_activity_ms"] = ((int) TimeSpan.FromSeconds(30).TotalMilliseconds).ToString();
			Values["agent.polling.app_update_ms"] = ((int) TimeSpan.FromMinutes(5).TotalMilliseconds).ToString();

			// Protect
			Values["protect.samples.probed"] = "50";
			Values["protect.samples.blocked"] = "25";
			Values["protect.samples.blocked_at_perimeter"] = "25";
			Values["protect.samples.exploited"] = "100";
			Values["protect.samples.suspicious"] = "100";
			Values["agent.dotnet.secret.protect_enable_custom_searchers"] = true.ToString();

			Values["api.certificate.ignore_cert_errors"] = "false";

			// How long to cache scanned stack traces.
			Values["assess.cache.enable_stacktrace_cache"] = true.ToString();
			// Unlike the other numbers, these are stored with underscore separators, so whatever
			// parses them must accept "300_000".
			Values["assess.cache.vulnerability_cache_retain_ms"] = "300_000"; // 5 minutes
			Values["assess.cache.vulnerability_cache_purge_ms"] = "30_000";

			// Assess can scan HTTP headers.
			Values["assess.enable_scan_headers"] = true.ToString();
			Values["assess.enable_scan_response"] = true.ToString();
			// Assess can detect potential applicable controls.
			Values["assess.enable_control_detection"] = true.ToString();

			// --------------------------------------

			#endregion

			#region Secret Keys

			//these keys have no "source" (other than defaults inside of .Net Agent) and cannot be changed.

			Values["agent.dotnet.secret.instrumentation_container_class"] = "Telrario.InstrumentationContainer";

			// How often should we poll the server for changes to potential controls.
			// This controls when our .NET agent checks the server for updates.
			Values["agent.dotnet.secret.potential_controls_interval_ms"] = ((int)TimeSpan.FromMinutes(1).TotalMilliseconds).ToString();

			// How long to wait between DotNetRemoteStatusService updates to the TeamServer
			Values["agent.dotnet.secret.remote_status_interval_ms"] = ((int)TimeSpan.FromSeconds(10).TotalMilliseconds).ToString();

			// 'Should connect' - whether a .NET agent should attempt to connect to TeamServer.
			Values["agent.dotnet.secret.should_connect"] = true.ToString();

			// How long to before pushing a new batch of library activity to the server.
			Values["agent.dotnet.secret.library_activity_interval_ms"] = ((int)TimeSpan.FromSeconds(30).TotalMilliseconds).ToString();

			// Whether the configuration being built is for use in a unit test context. This setting
			// should never be set to true in production.
			Values["agent.dotnet.secret.is_unit_test_context"] = false.ToString();

			// Diagnostic and debug outputs are off unless overridden.
			Values["agent.dotnet.secret.log_detailed_findings"] = false.ToString();
			Values["agent.dotnet.secret.log_agent_insights"] = false.ToString();
			Values["agent.dotnet.secret.finding_header"] = false.ToString();

			// --------------------------------------

			Values["agent.dotnet.debug.transform_deny_list"] = "";
			Values["agent.dotnet.debug.log_discovered_routes"] = false.ToString();
			Values["agent.dotnet.debug.log_method_sigs"] = false.ToString();
			Values["agent.dotnet.debug.log_modified_il"] = false.ToString();
			Values["agent.dotnet.secret.debug_delegate_workaround"] = false.ToString();
			Values["agent.dotnet.debug.log_current_culture"] = false.ToString();

			//Used by stream protector
			Values["inventory.inspect_database"] = true.ToString();
			Values["inventory.inspect_ldap"] = true.ToString();
			Values["inventory.inspect_web_calls"] = true.ToString();

			//Used by route coverage tracking
			Values["agent.route_coverage.enable"] = true.ToString();
			#endregion

		    // on .NET < 4.7, AppContexts are permanent, and create a memory leak.  Apply a 'kitchen sink' fix
		    // in these cases, that rewrites AppDomain and WebRequest
		    if (frameworkQuirksVersionHelper.TryGetQuirksVersion(out var quirksVersion))
		    {
                // Runs only when a quirks version could be read. For 4.6.2 the setting is added,
                // while 4.7 and later leave it absent.
                if (quirksVersion < new Version(4,7))
		        {
		            Values["agent.dotnet.enable_http_client_app_domain_isolation"] = true.ToString();
		        }
            }

			// Called last so that initialization sees the complete default set.
			base.Initialize();
		}

		/// <summary>
		/// Add settings to the map.
		/// </summary>
		/// <param name="configValues">a map of settings where the key is a '.'-delimited path in the config structure</param>
		public void AddSettings(Dictionary<string, string> configValues)
		{
			// Later values replace existing keys with the same name, including built-in defaults.
			// Keys not in configValues keep their current values.
			foreach (var key in configValues.Keys)
			{
				Values[key] = configValues[key];
			}

			// Raised once for the whole batch rather than once per key.
			OnSourceChanged(null);
		}

		public bool TryGetValue(string key, [NotNullWhen(true)]out string? value)
		{
			return Values.TryGetValue(key, out value);
		}
	}
}
