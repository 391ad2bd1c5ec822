/*
 * Catalogs the agent's configuration keys as const strings. The strings are grouped in nested
 * static classes whose lowercase names follow the dot-separated segments of each key, so a setting
 * is written in code as a path such as telrario.assess.sampling.window_ms. Most constants carry a
 * ConfigKey attribute with a description text, the CLR type the value is expected to parse into,
 * and optional metadata naming the runtime flavour and the per-runtime version strings the key
 * belongs to. The constants in the secret group carry no attribute. There are no methods, fields
 * with state or call order: callers only read these constants. Because they are const, C# copies
 * each value into every assembly that references it at compile time, so changing a string requires
 * rebuilding those callers.
 */
using System;
using System.Collections.Generic;

namespace Telrario.Common.Configurations
{
    /// <summary>
    /// Root of the key catalog. Each nested static class mirrors one dot-separated segment of the
    /// key path, so the constant's value equals its class path. For example,
    /// telrario.agent.logger.level holds "agent.logger.level". Keep that correspondence when adding
    /// keys, so that callers can find a key by where it sits.
    /// </summary>
    public static class telrario
    {
        /// <summary>
        /// The root class name is not part of any key, so this top-level switch is the bare string
        /// "enable". Other classes also declare a constant named enable, such as
        /// telrario.protect.enable; always qualify it with its full class path to pick the right
        /// one.
        /// </summary>
        [ConfigKey("Only set this property if you want to turn off Telrario. Set to `true` to turn the agent on; set to `false` to turn the agent off.", typeof(bool))]
        public const string enable = "enable";
        /// <summary>
        /// Holds the keys whose strings begin with "agent.". Runtime-specific settings sit under
        /// dotnet, and the logging, polling, route coverage and security logging groups sit beside
        /// it.
        /// </summary>
        public static class agent
        {
            /// <summary>
            /// Every constant below carries the "agent.dotnet." prefix. Many of them tag themselves
            /// with AgentsSupported and with separate SupportedAfterFramework and
            /// SupportedAfterCore strings, so a key can be tied to one runtime flavour or both.
            /// Where an attribute omits AgentsSupported, the attribute's default applies.
            /// </summary>
            public static class dotnet
            {
                /// <summary>
                /// The attribute type is string[], while the text the user writes is a
                /// comma-separated list, so the array is the parsed form of that text. The key is
                /// tagged NetFrameworkOnly, which ties it to the Framework agent alone, as
                /// application pools suggest.
                /// </summary>
                [ConfigKey("Set a list of application pool names that the agent does not instrument or analyze. Names must be formatted as a comma-separated list.", typeof(string[]), AgentsSupported = AgentsSupported.NetFrameworkOnly)]
                public const string app_pool_denylist = "agent.dotnet.app_pool_denylist";

                /// <summary>
                /// This key and the denylist above form a pair. By the description, a non-empty
                /// allowlist wins over the denylist, so when one of them changes, check how the
                /// other is documented before assuming either acts alone.
                /// </summary>
                [ConfigKey("Set a list of application pool names that the agent instruments or analyzes. If set, other application pools are ignored. Allowlist takes precedence over denylist. Names must be formatted as a comma-separated list.", typeof(string[]), AgentsSupported = AgentsSupported.NetFrameworkOnly)]
                public const string app_pool_allowlist = "agent.dotnet.app_pool_allowlist";

                /// <summary>
                /// Unlike the app_pool pair, this denylist and the allowlist below carry no
                /// AgentsSupported value, so they fall under the attribute's default runtime scope.
                /// By the description, the named applications are still instrumented and only their
                /// analysis is skipped.
                /// </summary>
                [ConfigKey("Set a list of application names that the agent does not analyze. (The applications are still instrumented). Names must be formatted as a comma-separated list.", typeof(string[]))]
                public const string application_denylist = "agent.dotnet.application_denylist";

                /// <summary>
                /// This is the application-level counterpart of the app pool allowlist. It uses the
                /// same string[] type and the same rule that the allowlist takes precedence over
                /// the denylist.
                /// </summary>
                [ConfigKey("Set a list of application names that the agent analyzes. If set, other applications are not analyzed, but are still instrumented. Allowlist takes precedence over denylist. Names must be formatted as a comma-separated list.", typeof(string[]))]
                public const string application_allowlist = "agent.dotnet.application_allowlist";

                /// <summary>
                /// NetFrameworkInstalledOnly is a different AgentsSupported value from
                /// NetFrameworkOnly. In this catalog only this key and enable_dvnr use it, so keep
                /// the two tags apart when copying an attribute.
                /// </summary>
                [ConfigKey("Enable an experimental profiler chaining feature to allow Telrario to work alongside other tools that use the CLR Profiling API.", typeof(bool), AgentsSupported = AgentsSupported.NetFrameworkInstalledOnly)]
                public const string enable_chaining = "agent.dotnet.enable_chaining";

                [ConfigKey("Indicate that the agent should produce a report that summarizes application hosting on the server (e.g., CLR versions, bitness or pipeline modes).", typeof(bool), AgentsSupported = AgentsSupported.NetFrameworkInstalledOnly)]
                public const string enable_dvnr = "agent.dotnet.enable_dvnr";

                [ConfigKey("Indicate that the agent should allow CLR optimizations of JIT-compiled methods.", typeof(bool))]
                public const string enable_instrumentation_optimizations = "agent.dotnet.enable_instrumentation_optimizations";

                [ConfigKey("Indicate that the agent should allow the CLR to inline methods that are not instrumented by Telrario.", typeof(bool))]
                public const string enable_jit_inlining = "agent.dotnet.enable_jit_inlining";

                [ConfigKey("Indicate that the agent should allow the CLR to perform transparency checks under full trust.", typeof(bool))]
                public const string enable_transparency_checks = "agent.dotnet.enable_transparency_checks";

                /// <summary>
                /// The type is a plain string rather than string[] because the value is a single
                /// regular expression matched against request paths, not a list. The leading space
                /// inside the description text is part of the literal as written.
                /// </summary>
                [ConfigKey(" Responses for request paths (e.g., HttpRequest.Path) that match this regex are not analyzed.", typeof(string), AgentsSupported = AgentsSupported.NetFrameworkOnly)]
                public const string web_module_allowlist = "agent.dotnet.web_module_allowlist";

                /// <summary>
                /// Named attribute arguments can appear in any order after the positional
                /// description and type, so the AgentsSupported and version arguments here and
                /// below are matched by name, not by position.
                /// </summary>
                [ConfigKey("Set to display ASCII art to std::out on agent startup.", typeof(bool), AgentsSupported = AgentsSupported.Both, SupportedAfterFramework="20.6.2")]
                public const string enable_cat = "agent.dotnet.enable_cat";

                [ConfigKey("Set to have the agent treat the ASP.NET 'EndRequest' event as the end of request processing. Otherwise, the 'PreSendRequestContent' event is used.", typeof(bool), SupportedAfterFramework="19.7.1", AgentsSupported = AgentsSupported.NetFrameworkOnly)]
                public const string restore_error_handling_after_sending_headers_behavior = "agent.dotnet.restore_error_handling_after_sending_headers_behavior";

                /// <summary>
                /// This key is scoped NetCoreOnly and gives only a SupportedAfterCore string,
                /// because no Framework version applies to it.
                /// </summary>
                [ConfigKey("Set to have the agent instrument specific types (e.g. Span) to support Assess data flow analysis.", typeof(bool), SupportedAfterCore="1.1.2", AgentsSupported=AgentsSupported.NetCoreOnly)]
                public const string enable_struct_dataflow = "agent.dotnet.enable_struct_dataflow";

                /// <summary>
                /// The four deadline keys form two pairs: a single-pattern limit and a total-rule
                /// limit, each in a general form and in a probe-analysis form. They are typed int
                /// in milliseconds, and the description reserves -1 as the value that disables
                /// cancellation.
                /// </summary>
                [ConfigKey("Sets the maximum amount of time a Protect regular expression is allowed to run before being cancelled. Set to -1 to never cancel regular expression execution.", typeof(int), SupportedAfterFramework="20.4.3", SupportedAfterCore = "1.5.0")]
                public const string protect_searchers_single_pattern_deadline_ms = "agent.dotnet.protect_searchers_single_pattern_deadline_ms";

                /// <summary>
                /// The probe-analysis variant carries its own, later version strings. This lets it
                /// be tuned separately from the general single-pattern deadline above.
                /// </summary>
                [ConfigKey("Sets the maximum amount of time a 'Probe Analysis' Protect regular expression is allowed to run before being cancelled. Set to -1 to never cancel regular expression execution.", typeof(int), SupportedAfterFramework="20.7.3", SupportedAfterCore = "1.5.11")]
                public const string protect_searchers_probe_analysis_single_pattern_deadline_ms = "agent.dotnet.protect_searchers_probe_analysis_single_pattern_deadline_ms";

                /// <summary>
                /// This is the whole-rule counterpart of the single-pattern deadline. Both are int
                /// milliseconds and use the same -1 convention.
                /// </summary>
                [ConfigKey("Sets the maximum amount of time a Protect rule is allowed to run before being cancelled. Set to -1 to never cancel Protect rule execution.", typeof(int), SupportedAfterFramework="20.4.3", SupportedAfterCore = "1.5.0")]
                public const string protect_searchers_total_rule_deadline_ms = "agent.dotnet.protect_searchers_total_rule_deadline_ms";

                [ConfigKey("Sets the maximum amount of time a 'Probe Analysis' Protect rule is allowed to run before being cancelled. Set to -1 to never cancel Protect rule execution.", typeof(int), SupportedAfterFramework="20.7.3", SupportedAfterCore = "1.5.11")]
                public const string protect_searchers_probe_analysis_total_rule_deadline_ms = "agent.dotnet.protect_searchers_probe_analysis_total_rule_deadline_ms";

                /// <summary>
                /// Because the value is an int of milliseconds, the largest age it can hold is
                /// 2,147,483,647 ms. Dividing by 86,400,000 ms per day gives about 24.8 days as the
                /// ceiling.
                /// </summary>
                [ConfigKey("Sets the maximum duration of time agent log files should be kept since last write before being deleted by the agent.", typeof(int), SupportedAfterFramework="20.6.1", SupportedAfterCore = "1.5.5")]
                public const string log_cleanup_maximum_age_ms = "agent.dotnet.log_cleanup_maximum_age_ms";

                /// <summary>
                /// The sense of this key is inverted compared with the enable_* keys: true turns
                /// the metric counters off. Keep that in mind when writing defaults or
                /// documentation next to the other flags.
                /// </summary>
                [ConfigKey("Suppresses gathering process-level metrics (process level metrics are gathered by default), used to identify performace problems. Metric counters may further decrease the stability of already unstable systems and can be disabled (set to true) if issues occur.", typeof(bool), SupportedAfterFramework="20.6.6", SupportedAfterCore = "1.5.10")]
                public const string suppress_metric_counters = "agent.dotnet.suppress_metric_counters";

                [ConfigKey("Enable file based application watching. The default is true. Set to false if file watching is causing locking issues.", typeof(bool), SupportedAfterFramework = "20.7.3", SupportedAfterCore = "1.5.11")]
                public const string enable_file_based_app_watching = "agent.dotnet.enable_file_based_app_watching";

                /// <summary>
                /// A bool that, by its description, makes a failure during initialization end the
                /// application instead of letting it run on without the agent.
                /// </summary>
                [ConfigKey("Terminate the application if Telrario fails to initialize. This can be used to fail-fast when configuration or communication errors may prevent Telrario Protect from being enabled. The default is false, which will allow the application to continue, possibly without Telrario enabled.", typeof(bool), SupportedAfterFramework = "20.7.4", SupportedAfterCore = "1.5.12")]
                public const string terminate_on_startup_error = "agent.dotnet.terminate_on_startup_error";

                /// <summary>
                /// Scoped NetCoreOnly. Per the description, setting it to false avoids an exception
                /// when middleware changes the maximum request body size.
                /// </summary>
                [ConfigKey("Enables or disables reading the request body. The default is true. Setting this to false will prevent an exception if the maximum request body size is modified in middleware.", typeof(bool), SupportedAfterCore = "1.5.17", AgentsSupported = AgentsSupported.NetCoreOnly)]
                public const string enable_reading_request_body = "agent.dotnet.enable_reading_request_body";

                [ConfigKey("Enables tracking of attacks through path resolution APIs for Protect. The default is true.", typeof(bool), AgentsSupported = AgentsSupported.Both, SupportedAfterCore = "1.7.5", SupportedAfterFramework = "21.1.4")]
                public const string enable_protect_path_resolution = "agent.dotnet.enable_protect_path_resolution";

                /// <summary>
                /// Both runtimes are covered here, and the key gives a version string for each
                /// flavour. The key controls whether the profiler adds the wrapped-task callback to
                /// Task and Task&lt;T&gt; returning methods.
                /// </summary>
                [ConfigKey("Enables the Profiler to apply instrumentation that adds the 'GetWrappedTask' Callback to methods that return Task/Task<T>. The default is true", typeof(bool), AgentsSupported = AgentsSupported.Both, SupportedAfterFramework = "21.1.4", SupportedAfterCore = "1.7.5")]
                public const string enable_wrapped_tasks = "agent.dotnet.enable_wrapped_tasks";

                /// <summary>
                /// Scoped NetFrameworkOnly. The description ties its default to the target
                /// Framework version of the application rather than to a fixed value.
                /// </summary>
                [ConfigKey("Enables HttpClient isolation using AppDomain remoting. This can be used to workaround .NET TLS version limitations at the cost of performace and stability. Enabled by default on applications targeting .NET Framwork < 4.7.0.", typeof(bool), AgentsSupported = AgentsSupported.NetFrameworkOnly, SupportedAfterFramework = "21.5.1")]
                public const string enable_http_client_app_domain_isolation = "agent.dotnet.enable_http_client_app_domain_isolation";

                [ConfigKey("Enables LINQ optimizations to improve performance at the cost of possible false negitives.", typeof(bool), AgentsSupported = AgentsSupported.NetFrameworkOnly, SupportedAfterFramework = "50.0.1", SupportedAfterCore = "2.1.0")]
                public const string enable_linq_optimizations = "agent.dotnet.enable_linq_optimizations";

                /// <summary>
                /// Diagnostic keys live under "agent.dotnet.debug.", with two further groups,
                /// exception_logging and performance_timings, nested inside.
                /// </summary>
                public static class debug
                {
                    [ConfigKey("Set to have the agent's profiler log the method signatures of all methods JIT compiled by the runtime.", typeof(bool), SupportedAfterFramework="19.6.2")]
                    public const string log_method_sigs = "agent.dotnet.debug.log_method_sigs";
                    [ConfigKey("Set to log a representation of the IL of methods instrumented by the agent's profiler.", typeof(bool), SupportedAfterFramework="19.6.2")]
                    public const string log_modified_il = "agent.dotnet.debug.log_modified_il";
                    [ConfigKey("Set to enable additional logging of agent caching and runtime loading of app domains, assemblies, modules, and classes.", typeof(bool), SupportedAfterFramework = "19.11.4", SupportedAfterCore = "1.0.2")]
                    public const string log_profiler_cache = "agent.dotnet.debug.log_profiler_cache";
                    [ConfigKey("Set to enable logging of discovered routes.", typeof(bool), AgentsSupported = AgentsSupported.Both, SupportedAfterFramework="21.2.2", SupportedAfterCore = "1.7.7")]
                    public const string log_discovered_routes = "agent.dotnet.debug.log_discovered_routes";
                    [ConfigKey("Enables additional DEBUG level logging that is useful for diagnosing 'Wrapped Tasks'. The default it false", typeof(bool), AgentsSupported = AgentsSupported.Both, SupportedAfterFramework = "21.3.5", SupportedAfterCore = "1.8.2")]
                    public const string log_wrapped_tasks = "agent.dotnet.debug.log_wrapped_tasks";
                    /// <summary>
                    /// This key has the same string[] type as the comma-separated lists above, but
                    /// the description asks for a YAML list here. So the attribute type alone does
                    /// not tell which input format a string[] key expects.
                    /// </summary>
                    [ConfigKey("Set to disabled specific Transforms being used by the Profiler, this is a YAML list (not a comma-delimited list).", typeof(string[]), AgentsSupported = AgentsSupported.Both, SupportedAfterFramework = "21.6.4", SupportedAfterCore = "1.9.5")]
                    public const string transform_deny_list = "agent.dotnet.debug.transform_deny_list";
                    [ConfigKey("Set to have the Current Culture added to every log statement.", typeof(bool), SupportedAfterFramework = "50.0.9", SupportedAfterCore = "2.1.8")]
                    public const string log_current_culture = "agent.dotnet.debug.log_current_culture";

                    /// <summary>
                    /// Keys here have the prefix "agent.dotnet.debug.exception_logging."; all three
                    /// share the same pair of version strings.
                    /// </summary>
                    public static class exception_logging
                    {
                        /// <summary>
                        /// The value type is the ExceptionLoggingMode enum from the Enums
                        /// namespace, so the text is expected to name one of that enum's members.
                        /// </summary>
                        [ConfigKey("The mode of exceptions being logged (currently supports OFF and ALL).", typeof(Enums.ExceptionLoggingMode), SupportedAfterFramework = "21.3.5", SupportedAfterCore = "1.8.2")]
                        public const string mode = "agent.dotnet.debug.exception_logging.mode";
                        [ConfigKey("Set to enable Stack Trace collection.", typeof(bool), SupportedAfterFramework = "21.3.5", SupportedAfterCore = "1.8.2")]
                        public const string capture_stack_traces = "agent.dotnet.debug.exception_logging.capture_stack_traces";
                        /// <summary>
                        /// Although the value is a comma-delimited list of type names, the
                        /// attribute records it as a single string, not string[]. The example
                        /// inside the description shows fully qualified type names.
                        /// </summary>
                        [ConfigKey("Set to disable logging of specific types, comma-delimited list. Example 'Telrario.Sensors.Protect.AttackBlockedException,System.Net.Sockets.SocketException", typeof(string), SupportedAfterFramework = "21.3.5", SupportedAfterCore = "1.8.2")]
                        public const string type_filter = "agent.dotnet.debug.exception_logging.type_filter";
                    }
                    /// <summary>
                    /// These keys live under "agent.dotnet.debug.performance_timings.", so
                    /// performance_timings.enable is a different key from the root enable and from
                    /// the other enable constants.
                    /// </summary>
                    public static class performance_timings
                    {
                        [ConfigKey("Set to have per-request diagnostic timings written to the log.", typeof(string), SupportedAfterFramework = "20.12.1", SupportedAfterCore = "1.9.8", AgentsSupported = AgentsSupported.Both)]
                        public const string enable = "agent.dotnet.debug.performance_timings.enable";

                        /// <summary>
                        /// A duration in milliseconds typed int. By the description, timings
                        /// shorter than this are left out of the log.
                        /// </summary>
                        [ConfigKey("Set the minimum duration of a timing, for it to be written to the log.", typeof(int), SupportedAfterFramework = "20.12.1", SupportedAfterCore = "1.9.8", AgentsSupported = AgentsSupported.Both)]
                        public const string minimum_ms = "agent.dotnet.debug.performance_timings.minimum_ms";
                    }
                }
                /// <summary>
                /// Keys under "agent.dotnet.feature_flags." switch individual profiler behaviours.
                /// Two of the three are described as default enabled.
                /// </summary>
                public static class feature_flags
                {
                    [ConfigKey("Set to enable IL Maps for transformed IL (default enabled).", typeof(bool), SupportedAfterFramework = "21.4.2", SupportedAfterCore = "1.8.4")]
                    public const string enable_il_maps = "agent.dotnet.feature_flags.enable_il_maps";

                    [ConfigKey("Set to enable HttpRequest methods to be rewritten to use locking (default enabled).", typeof(bool), SupportedAfterFramework = "50.0.4", SupportedAfterCore = "2.1.3")]
                    public const string enable_httprequest_locks = "agent.dotnet.feature_flags.enable_httprequest_locks";

                    /// <summary>
                    /// By the description, this key moves metadata emit from on-demand to
                    /// module-load time.
                    /// </summary>
                    [ConfigKey("Set to force metadata emit to happen on module load (instead of being lazy/on-demand)", typeof(bool), SupportedAfterFramework = "50.0.11", SupportedAfterCore = "2.1.10")]
                    public const string enable_emit_on_moduleload = "agent.dotnet.feature_flags.enable_emit_on_moduleload";
                }

                /// <summary>
                /// The group adds two path levels, so the constant below reads as
                /// telrario.agent.dotnet.library_usage.reporting.enable and holds
                /// "agent.dotnet.library_usage.reporting.enable".
                /// </summary>
                public static class library_usage
                {
                    public static class reporting
                    {
                        /// <summary>
                        /// By the description, setting false falls back to reporting class counts
                        /// instead of library usage.
                        /// </summary>
                        [ConfigKey("Set to `false` to fall back to class count reporting to Team Server.", typeof(bool), SupportedAfterFramework="20.7.2", SupportedAfterCore="1.5.11")]
                        public const string enable = "agent.dotnet.library_usage.reporting.enable";
                    }
                }

                /// <summary>
                /// Three int ceilings under "agent.dotnet.model_binding.". By the descriptions,
                /// processing stops at whichever limit is reached: object depth, number of
                /// collected sources or number of errors.
                /// </summary>
                public static class model_binding
                {
                    [ConfigKey("Controls the upper limits of model binding, processing will stop once the specified object depth has been reached", typeof(int), SupportedAfterFramework = "21.4.2", SupportedAfterCore = "1.8.4", AgentsSupported = AgentsSupported.Both)]
                    public const string max_tree_depth = "agent.dotnet.model_binding.max_tree_depth";

                    [ConfigKey("Controls the upper limits of model binding, processing will stop once the specified number of sources have been collected", typeof(int), SupportedAfterFramework = "21.4.2", SupportedAfterCore = "1.8.4", AgentsSupported = AgentsSupported.Both)]
                    public const string max_source_count = "agent.dotnet.model_binding.max_source_count";

                    [ConfigKey("Controls the upper limits of model binding, processing will stop once the specified number of errors have been encountered", typeof(int), SupportedAfterFramework = "21.4.2", SupportedAfterCore = "1.8.4", AgentsSupported = AgentsSupported.Both)]
                    public const string max_error_count = "agent.dotnet.model_binding.max_error_count";
                }

                /// <summary>
                /// None of these constants carries a ConfigKey attribute, so no description, value
                /// type, runtime scope or version is recorded for them. Reflection that looks for
                /// the attribute finds nothing on these fields. They still follow the same
                /// class-path-to-string rule as the rest.
                /// </summary>
                public static class secret
                {
                    public const string should_connect = "agent.dotnet.secret.should_connect";
                    public const string log_detailed_findings = "agent.dotnet.secret.log_detailed_findings";
                    public const string log_agent_insights = "agent.dotnet.secret.log_agent_insights";
                    public const string finding_header = "agent.dotnet.secret.finding_header";
                    public const string enable_cie_support = "agent.dotnet.secret.enable_cie_support";
                    public const string debug_delegate_workaround = "agent.dotnet.secret.debug_delegate_workaround";
                    public const string try_binding_from_install_directory_workaround = "agent.dotnet.secret.try_binding_from_install_directory_workaround";
                    public const string instrumentation_container_class = "agent.dotnet.secret.instrumentation_container_class";
                    public const string is_unit_test_context = "agent.dotnet.secret.is_unit_test_context";
                    /// <summary>
                    /// The three *_interval_ms keys are named with a millisecond suffix like the
                    /// polling keys. No attribute fixes their value type.
                    /// </summary>
                    public const string library_activity_interval_ms = "agent.dotnet.secret.library_activity_interval_ms";
                    public const string remote_status_interval_ms = "agent.dotnet.secret.remote_status_interval_ms";
                    public const string potential_controls_interval_ms = "agent.dotnet.secret.potential_controls_interval_ms";
                    /// <summary>
                    /// This key and the next name two sources for Protect rules: one mentions an
                    /// embedded assembly, the other a local file path.
                    /// </summary>
                    public const string protect_rules_embeddedassembly = "agent.dotnet.secret.protect_rules_embeddedassembly";
                    public const string protect_rules_localfilepath = "agent.dotnet.secret.protect_rules_localfilepath";
                    public const string protect_enable_custom_searchers = "agent.dotnet.secret.protect_enable_custom_searchers";
                    /// <summary>
                    /// The override keys come in pattern and keyword pairs per rule family:
                    /// cmdinjection, pathtraversal, sqlinjection, xss and unsafefileupload. Bot
                    /// blocking has only a patterns override. Add both halves when introducing a
                    /// new family.
                    /// </summary>
                    public const string protect_botblocking_patternsoverride = "agent.dotnet.secret.protect_botblocking_patternsoverride";
                    public const string protect_cmdinjection_patternsoverride = "agent.dotnet.secret.protect_cmdinjection_patternsoverride";
                    public const string protect_cmdinjection_keywordsoverride = "agent.dotnet.secret.protect_cmdinjection_keywordsoverride";
                    public const string protect_pathtraversal_patternsoverride = "agent.dotnet.secret.protect_pathtraversal_patternsoverride";
                    public const string protect_pathtraversal_keywordsoverride = "agent.dotnet.secret.protect_pathtraversal_keywordsoverride";
                    public const string protect_sqlinjection_patternsoverride = "agent.dotnet.secret.protect_sqlinjection_patternsoverride";
                    public const string protect_sqlinjection_keywordsoverride = "agent.dotnet.secret.protect_sqlinjection_keywordsoverride";
                    public const string protect_xss_patternsoverride = "agent.dotnet.secret.protect_xss_patternsoverride";
                    public const string protect_xss_keywordsoverride = "agent.dotnet.secret.protect_xss_keywordsoverride";
                    public const string protect_unsafefileupload_patternsoverride = "agent.dotnet.secret.protect_unsafefileupload_patternsoverride";
                    public const string protect_unsafefileupload_keywordsoverride = "agent.dotnet.secret.protect_unsafefileupload_keywordsoverride";
                    /// <summary>
                    /// Like every constant in this group, this key has no attribute, so nothing in
                    /// the catalog describes its accepted values.
                    /// </summary>
                    public const string skip_max_supported_version_check = "agent.dotnet.secret.skip_max_supported_version_check";
                    public const string use_callvirt_for_delegate_invoke = "agent.dotnet.secret.use_callvirt_for_delegate_invoke";
                }
            }

            /// <summary>
            /// Keys under "agent.logger." configure the agent's own log output, separately from the
            /// security_logger group further down.
            /// </summary>
            public static class logger
            {
                /// <summary>
                /// The value type is the log-level enum from the ServerStartup messages namespace,
                /// so valid inputs are that enum's member names. The description lists DISABLED
                /// through TRACE.
                /// </summary>
                [ConfigKey("Set the the log output level. Valid options are `DISABLED`, `ERROR`, `WARN`, `INFO`, `DEBUG`, and `TRACE`.", typeof(Common.TeamServerMessages.ServerStartup.TeamServerLogLevel))]
                public const string level = "agent.logger.level";

                [ConfigKey("Set to `true` to redirect all logs to `stdout` instead of the file system.", typeof(bool), SupportedAfterFramework = "20.10.1", SupportedAfterCore = "1.5.20")]
                public const string stdout = "agent.logger.stdout";

                /// <summary>
                /// The size is an int in megabytes, unlike the millisecond durations elsewhere. By
                /// the description, the agent tries to keep each log file below it.
                /// </summary>
                [ConfigKey("Set the roll size for log files (in megabytes). The agent will attempt to prevent the log file from being larger then this size.", typeof(int), SupportedAfterFramework = "21.2.1", SupportedAfterCore = "1.7.6")]
                public const string roll_size = "agent.logger.roll_size";

                /// <summary>
                /// By the description, zero turns backups off rather than meaning no limit. This is
                /// the opposite of the zero convention used by the assess event limits.
                /// </summary>
                [ConfigKey("Set the number of backup files to keep (set to `0` to disable).", typeof(int), SupportedAfterFramework = "21.2.1", SupportedAfterCore = "1.7.6")]
                public const string backups = "agent.logger.backups";
            }

            /// <summary>
            /// All three polling keys are int intervals in milliseconds and carry no runtime or
            /// version metadata. Like any int millisecond value, each tops out near 24.8 days.
            /// </summary>
            public static class polling
            {
                [ConfigKey("Set the frequency with which the agent sends application activity to the Telrario UI.", typeof(int))]
                public const string app_activity_ms = "agent.polling.app_activity_ms";

                [ConfigKey("Set the the frequency with which the agent sends application updates to the Telrario UI.", typeof(int))]
                public const string app_update_ms = "agent.polling.app_update_ms";

                [ConfigKey("Set the the frequency with which the agent sends server updates to the Telrario UI.", typeof(int))]
                public const string server_activity_ms = "agent.polling.server_activity_ms";
            }

            public static class route_coverage
            {
                /// <summary>
                /// This flag is written with a false-to-disable sense, so its effective default is
                /// on.
                /// </summary>
                [ConfigKey("Set to `false` for the agent to not send route-based coverage data to the Telrario UI.", typeof(bool))]
                public const string enable = "agent.route_coverage.enable";
            }

            /// <summary>
            /// The level key here uses the same enum type as agent.logger.level but is a separate
            /// key, so the two logs can run at different levels.
            /// </summary>
            public static class security_logger
            {
                [ConfigKey("Set the log level for security logging. Valid options are `DISABLED`, `ERROR`, `WARN`, `INFO`, `DEBUG`, and `TRACE`.", typeof(Common.TeamServerMessages.ServerStartup.TeamServerLogLevel))]
                public const string level = "agent.security_logger.level";

                /// <summary>
                /// Keys under "agent.security_logger.syslog." describe the Syslog target and the
                /// per-outcome message severities.
                /// </summary>
                public static class syslog
                {
                    [ConfigKey("Set to `true` to enable Syslog logging.", typeof(bool))]
                    public const string enable = "agent.security_logger.syslog.enable";

                    [ConfigKey("Set the IP address of the Syslog server to which the agent should send messages.", typeof(string))]
                    public const string ip = "agent.security_logger.syslog.ip";

                    /// <summary>
                    /// The port is typed int, so the type alone accepts values outside the 0 to
                    /// 65535 port range.
                    /// </summary>
                    [ConfigKey("Set the port of the Syslog server to which the agent should send messages.", typeof(int))]
                    public const string port = "agent.security_logger.syslog.port";

                    [ConfigKey("Set the facility code of the messages the agent sends to Syslog.", typeof(string))]
                    public const string facility = "agent.security_logger.syslog.facility";

                    /// <summary>
                    /// The five severity keys share the SyslogSeverity enum type, one for each
                    /// attack outcome: exploited, blocked, blocked at perimeter, probed and
                    /// suspicious. A new outcome would need its own key with the same type.
                    /// </summary>
                    [ConfigKey("Set the log level of Exploited attacks. Value options are `ALERT`, `CRITICAL`, `ERROR`, `WARNING`, `NOTICE`, `INFO`, and `DEBUG`.", typeof(Common.TeamServerMessages.Protect.Syslog.SyslogSeverity))]
                    public const string severity_exploited = "agent.security_logger.syslog.severity_exploited";

                    [ConfigKey("Set the log level of Blocked attacks. Value options are `ALERT`, `CRITICAL`, `ERROR`, `WARNING`, `NOTICE`, `INFO`, and `DEBUG`.", typeof(Common.TeamServerMessages.Protect.Syslog.SyslogSeverity))]
                    public const string severity_blocked = "agent.security_logger.syslog.severity_blocked";

                    [ConfigKey("Set the log level of Blocked At Perimeter attacks. Value options are `ALERT`, `CRITICAL`, `ERROR`, `WARNING`, `NOTICE`, `INFO`, and `DEBUG`.", typeof(Common.TeamServerMessages.Protect.Syslog.SyslogSeverity))]
                    public const string severity_blocked_perimeter = "agent.security_logger.syslog.severity_blocked_perimeter";

                    [ConfigKey("Set the log level of Probed attacks. Value options are `ALERT`, `CRITICAL`, `ERROR`, `WARNING`, `NOTICE`, `INFO`, and `DEBUG`.", typeof(Common.TeamServerMessages.Protect.Syslog.SyslogSeverity))]
                    public const string severity_probed = "agent.security_logger.syslog.severity_probed";

                    [ConfigKey("Set the log level of Suspicious attacks. Value options are `ALERT`, `CRITICAL`, `ERROR`, `WARNING`, `NOTICE`, `INFO`, and `DEBUG`.", typeof(Common.TeamServerMessages.Protect.Syslog.SyslogSeverity))]
                    public const string severity_suspicious = "agent.security_logger.syslog.severity_suspicious";

                    /// <summary>
                    /// The type is the SyslogConnectionType enum. By the description, its members
                    /// are UNENCRYPTED and ENCRYPTED.
                    /// </summary>
                    [ConfigKey("Set the connection type used for Syslog messages. Value options are `UNENCRYPTED` and `ENCRYPTED`.", typeof(Common.TeamServerMessages.Protect.Syslog.SyslogConnectionType))]
                    public const string connection_type = "agent.security_logger.syslog.connection_type";
                }
            }

        }
        /// <summary>
        /// Keys under "api." cover how the agent reaches the UI: address, credentials, TLS, client
        /// certificate and proxy.
        /// </summary>
        public static class api
        {
            [ConfigKey("Set the URL for the Telrario UI.", typeof(string))]
            public const string url = "api.url";

            [ConfigKey("Set the API key needed to communicate with the Telrario UI.", typeof(string))]
            public const string api_key = "api.api_key";

            /// <summary>
            /// By their descriptions, service_key and user_name are both inputs to the
            /// Authorization header, so they are expected to be set together.
            /// </summary>
            [ConfigKey("Set the service key needed to communicate with the Telrario UI. It is used to calculate the Authorization header.", typeof(string))]
            public const string service_key = "api.service_key";

            [ConfigKey("Set the user name used to communicate with the Telrario UI. It is used to calculate the Authorization header.", typeof(string))]
            public const string user_name = "api.user_name";

            /// <summary>
            /// The type is System.Net.SecurityProtocolType. The description shows the default as
            /// several of its values joined with |, so one setting can name more than one protocol
            /// version.
            /// </summary>
            [ConfigKey("Set the version of the TLS protocol the agent uses to communicate with the Telrario UI. The .NET agent default behavior is (SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12).", typeof(System.Net.SecurityProtocolType))]
            public const string tls_versions = "api.tls_versions";

            /// <summary>
            /// certificate_location selects between two branches. cer_file belongs to the File
            /// branch, while store_name, store_location, find_type and find_value belong to the
            /// Store branch. By the description, enable set to false makes the agent ignore the
            /// whole section.
            /// </summary>
            public static class certificate
            {
                [ConfigKey("If set to `false`, the agent will ignore the certificate configuration in this section.", typeof(bool))]
                public const string enable = "api.certificate.enable";

                [ConfigKey("When set to `true`, the agent ignores certificate verification errors when the agent communicates with the Telrario UI.", typeof(bool))]
                public const string ignore_cert_errors = "api.certificate.ignore_cert_errors";

                /// <summary>
                /// The type is the CertificateLocation enum from Configurations.Enums. Its value
                /// decides which of the keys below are relevant.
                /// </summary>
                [ConfigKey("Determine the location from which the agent loads a client certificate. Value options include `File` or `Store`.", typeof(Configurations.Enums.CertificateLocation))]
                public const string certificate_location = "api.certificate.certificate_location";

                [ConfigKey("Set the absolute path to the client certificate's .CER file for communication with Telrario UI. The `certificate_location` property must be set to `File`.", typeof(string))]
                public const string cer_file = "api.certificate.cer_file";

                /// <summary>
                /// The store keys use the .NET X509Certificates enums StoreName, StoreLocation and
                /// X509FindType, so valid inputs are the names of those enums' members.
                /// </summary>
                [ConfigKey("Specify the name of certificate store to open. The `certificate_location` property must be set to `Store`. Value options include `AuthRoot`, `CertificateAuthority`, `My`, `Root`, `TrustedPeople`, or `TrustedPublisher`.", typeof(System.Security.Cryptography.X509Certificates.StoreName))]
                public const string store_name = "api.certificate.store_name";

                [ConfigKey("Specify the location of the certificate store. The `certificate_location` property must be set to `Store`. Value options include `CurrentUser` or `LocalMachine`.", typeof(System.Security.Cryptography.X509Certificates.StoreLocation))]
                public const string store_location = "api.certificate.store_location";

                [ConfigKey("Specify the type of value the agent uses to find the certificate in the collection of certificates from the certificate store. The `certificate_location` property must be set to `Store`. Value options include `FindByIssuerDistinguishedName`, `FindByIssuerName`, `FindBySerialNumber`, `FindBySubjectDistinguishedName`, `FindBySubjectKeyIdentifier`, `FindBySubjectName`, or `FindByThumbprint`.", typeof(System.Security.Cryptography.X509Certificates.X509FindType))]
                public const string find_type = "api.certificate.find_type";

                /// <summary>
                /// Per the description, find_value works with find_type. When several certificates
                /// match, the first one returned by the store is used.
                /// </summary>
                [ConfigKey("Specify the value the agent uses in combination with `find_type` to find a certification in the certificate store. Note - The agent will use the first certificate from the certificate store that matches this search criteria.", typeof(string))]
                public const string find_value = "api.certificate.find_value";
            }

            public static class proxy
            {
                /// <summary>
                /// By the description, this key is tri-state. An explicit bool decides, and when
                /// the key is absent, a valid host and port decide instead.
                /// </summary>
                [ConfigKey("Add a property value to determine if the agent should communicate with the Telrario UI over a proxy. If a property value is not present, the presence of a valid proxy host and port determines enabled status.", typeof(bool))]
                public const string enable = "api.proxy.enable";

                /// <summary>
                /// Per the description, url is an alternative to the separate scheme, host and port
                /// settings, and setting both raises an error.
                /// </summary>
                [ConfigKey("Set this property as an alternate for `scheme://host:port`. It takes precedence over the other settings, if specified; however, an error will be thrown if both the URL and individual properties are set.", typeof(string))]
                public const string url = "api.proxy.url";

                [ConfigKey("Set the proxy user.", typeof(string))]
                public const string user = "api.proxy.user";

                [ConfigKey("Set the proxy password.", typeof(string))]
                public const string pass = "api.proxy.pass";

                /// <summary>
                /// This is the only key in the catalog that lists its allowed strings in
                /// SupportedValues. The three entries match the options named in the description,
                /// so keep the array and the text in step.
                /// </summary>
                [ConfigKey("Set the proxy authentication type. Value options are `NTLM`, `Digest`, and `Basic`.", typeof(string), SupportedValues = new string[] { "NTLM", "Digest", "Basic" })]
                public const string auth_type = "api.proxy.auth_type";
            }
        }
        /// <summary>
        /// Keys under "application." override or add to what the agent reports about the
        /// application itself.
        /// </summary>
        public static class application
        {
            [ConfigKey("Override the reported application name.", typeof(string))]
            public const string name = "application.name";

            [ConfigKey("Add the name of the application group with which this application should be associated in the Telrario UI.", typeof(string))]
            public const string group = "application.group";

            [ConfigKey("dd the application code this application should use in the Telrario UI.", typeof(string))]
            public const string code = "application.code";

            [ConfigKey("Override the reported application version.", typeof(string))]
            public const string version = "application.version";

            [ConfigKey("Apply labels to an application. Labels must be formatted as a comma-delimited list. Example - label1,label2,label3", typeof(string))]
            public const string tags = "application.tags";

            /// <summary>
            /// The value is one string of comma-separated key=value pairs, not a string[]. The
            /// description ties its format to RFC 2253.
            /// </summary>
            [ConfigKey("Define a set of key=value pairs (which conforms to RFC 2253) for specifying user-defined metadata associated with the application. The set must be formatted as a comma-delimited list of `key=value` pairs. Example - \"business-unit=accounting, office=Baltimore\"", typeof(string))]
            public const string metadata = "application.metadata";

            /// <summary>
            /// session_id and session_metadata are documented as mutually exclusive. Per the
            /// descriptions, setting both, or setting an invalid session ID, disables the agent.
            /// </summary>
            [ConfigKey("Provide the ID of a session which already exists in the Telrario UI. Vulnerabilities discovered by the agent are associated with this session. If an invalid ID is supplied, the agent will be disabled. This option and `application.session_metadata` are mutually exclusive; if both are set, the agent will be disabled.", typeof(string))]
            public const string session_id = "application.session_id";

            [ConfigKey("Provide metadata which is used to create a new session ID in the Telrario UI. Vulnerabilities discovered by the agent are associated with this new session. This value should be formatted as key=value pairs (conforming to RFC 2253). Available key names for this configuration are branchName, buildNumber, commitHash, committer, gitTag, repository, testRun, and version. This option and `application.session_id` are mutually exclusive; if both are set the agent will be disabled.", typeof(string))]
            public const string session_metadata = "application.session_metadata";
        }

        public static class assess
        {
            /// <summary>
            /// Like protect.enable, this key is tri-state. A present bool decides, and an absent
            /// key leaves the choice to the UI, so a missing value is not the same as false.
            /// </summary>
            [ConfigKey("Include this property to determine if the Assess feature should be enabled. If this property is not present, the decision is delegated to the Telrario UI.", typeof(bool))]
            public const string enable = "assess.enable";

            /// <summary>
            /// The type is the AssessEventDetail enum. Per the description, Full calls ToString on
            /// captured objects, while Minimal keeps only strings and records type names for other
            /// values.
            /// </summary>
            [ConfigKey("Control the values captured by Assess vulnerability events. `Full` captures most values by calling ToString on objects, which can provide more info but causes increased memory usage. `Minimal` has better performance as it only captures String type objects as strings and uses type name for other object type values.", typeof(Configurations.Enums.AssessEventDetail))]
            public const string event_detail = "assess.event_detail";

            /// <summary>
            /// The type is the StackTraceConfiguration enum, with ALL, SOME and NONE named in the
            /// description.
            /// </summary>
            [ConfigKey("Control whether stack traces are captured for Assess events. Value options are `ALL`, `SOME`, or `NONE`.", typeof(Configurations.Enums.StackTraceConfiguration))]
            public const string stacktraces = "assess.stacktraces";

            [ConfigKey("Set to `false` to disable response header scanning.", typeof(bool))]
            public const string enable_scan_headers = "assess.enable_scan_headers";

            [ConfigKey("Set to `false` to disable response scanning.", typeof(bool))]
            public const string enable_scan_response = "assess.enable_scan_response";

            [ConfigKey("Enable the dynamic detection of potential sanitizers and validators for the agent to report to Telrario.", typeof(bool))]
            public const string enable_control_detection = "assess.enable_control_detection";

            /// <summary>
            /// Zero here means no limit, per the description, not "observe nothing". The same holds
            /// for max_propagation_events below.
            /// </summary>
            [ConfigKey("Set the maximum number of untrusted data flows to observe per request. Set to zero to observe all data flows without limit.", typeof(int))]
            public const string max_context_source_events = "assess.max_context_source_events";

            [ConfigKey("Set the maximum number of untrusted data flow propagations to observe per request. Set to zero to observe all data flow propagations without limit.", typeof(int))]
            public const string max_propagation_events = "assess.max_propagation_events";

            /// <summary>
            /// The rule list is typed string[], while assess.tags below is a single string even
            /// though both are comma-delimited. So the declared types differ for similar input.
            /// </summary>
            [ConfigKey("Define a list of Assess rules to disable in the agent. The rules must be formatted as a comma-delimited list. Example - Set \"reflected-xss,sql-injection\" to disable the reflected-xss rule and the sql-injection rule.", typeof(string[]))]
            public const string disabled_rules = "assess.disabled_rules";

            [ConfigKey("Apply a list of labels to vulnerabilities and preflight messages. Labels must be formatted as a comma-delimited list. Example - label1, label2, label3", typeof(string))]
            public const string tags = "assess.tags";

            /// <summary>
            /// Keys under "assess.cache." control how vulnerabilities are kept for duplicate
            /// detection. The retain period and the purge interval are separate int millisecond
            /// values.
            /// </summary>
            public static class cache
            {
                [ConfigKey("Use clever hack to cache stack trace vulnerabilities. (Applicable only for Development environments.)", typeof(bool))]
                public const string enable_stacktrace_cache = "assess.cache.enable_stacktrace_cache";

                /// <summary>
                /// This is how long a cached vulnerability counts for duplicate detection. The
                /// purge key below sets how often expired entries are removed.
                /// </summary>
                [ConfigKey("Set the length of time to cache vulnerabilities for duplicate detection.", typeof(int))]
                public const string vulnerability_cache_retain_ms = "assess.cache.vulnerability_cache_retain_ms";

                [ConfigKey("Set the frequency with which to purge cached vulnerabilities that have expired.", typeof(int))]
                public const string vulnerability_cache_purge_ms = "assess.cache.vulnerability_cache_purge_ms";
            }

            /// <summary>
            /// Sampling is controlled by a flag, a baseline count, a request frequency and a window
            /// length in milliseconds. Per the descriptions, within each window the first baseline
            /// requests are analyzed, then every nth request after them.
            /// </summary>
            public static class sampling
            {
                [ConfigKey("Set to `false` to disable sampling.", typeof(bool))]
                public const string enable = "assess.sampling.enable";

                [ConfigKey("This property indicates the number of requests to analyze in each window before sampling begins.", typeof(int))]
                public const string baseline = "assess.sampling.baseline";

                /// <summary>
                /// As an example taken from the descriptions, with baseline 5 and request_frequency
                /// 10, the first 5 requests in a window are analyzed and after that every tenth
                /// one. The window_ms key below then starts a new sample set.
                /// </summary>
                [ConfigKey("This property indicates that every *nth* request after the baseline is analyzed.", typeof(int))]
                public const string request_frequency = "assess.sampling.request_frequency";

                [ConfigKey("This property indicates the duration for which a sample set is valid.", typeof(int))]
                public const string window_ms = "assess.sampling.window_ms";
            }
        }
        /// <summary>
        /// Keys under "inventory." switch inventory features and the individual database, LDAP and
        /// web call inspections, and attach library labels.
        /// </summary>
        public static class inventory
        {
            [ConfigKey("Set to `false` to disable inventory features in the agent.", typeof(bool))]
            public const string enable = "inventory.enable";

            [ConfigKey("Set the boolean to enable or disable DB inspection when analyzing applications.", typeof(bool))]
            public const string inspect_database = "inventory.inspect_database";

            [ConfigKey("Set the boolean to enable or diable LDAP inspection when analyzing applications.", typeof(bool))]
            public const string inspect_ldap = "inventory.inspect_ldap";

            [ConfigKey("Set the boolean to enable or disable inspections of web calls when analyzing applications.", typeof(bool))]
            public const string inspect_web_calls = "inventory.inspect_web_calls";

            [ConfigKey("Apply a list of labels to libraries. Labels must be formatted as a comma-delimited list. Example - label1, label2, label3", typeof(string))]
            public const string tags = "inventory.tags";
        }
        /// <summary>
        /// The Protect group mirrors Assess in treating an absent enable key as deferring the
        /// decision to the UI.
        /// </summary>
        public static class protect
        {
            [ConfigKey("Determine if Protect should be enabled. If this property is not present, the decision is delegated to the Telrario UI.", typeof(bool))]
            public const string enable = "protect.enable";

            public static class analysis_cache
            {
                [ConfigKey("Set to `false` to disable the use of the analysis cache.", typeof(bool))]
                public const string enable = "protect.analysis_cache.enable";
            }

            /// <summary>
            /// The class names below drop hyphens that the key strings keep. Their underscores
            /// stand for hyphens in the key string, so the class path does not spell the key
            /// exactly.
            /// </summary>
            public static class rules
            {
                [ConfigKey("Define a list of Protect rules to disable in the agent. The rules must be formatted as a comma-delimited list.", typeof(string[]))]
                public const string disabled_rules = "protect.rules.disabled_rules";

                /// <summary>
                /// The class is named botblocker, but its key segment is "bot-blocker". When adding
                /// a rule, write the hyphenated rule name in the string rather than copying the
                /// class name.
                /// </summary>
                public static class botblocker
                {
                    [ConfigKey("Set to `true` for the agent to block known bots.", typeof(bool))]
                    public const string enable = "protect.rules.bot-blocker.enable";
                }

                /// <summary>
                /// Every rule class below holds a single mode key typed as the ProtectionMode enum
                /// from the AppCreate messages namespace. The descriptions are identical and only
                /// the rule segment changes.
                /// </summary>
                public static class cmdinjection
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.cmd-injection.mode";
                }

                /// <summary>
                /// This shows the mapping in full: cmdinjection_command_backdoors holds
                /// "protect.rules.cmd-injection-command-backdoors.mode". The leading cmdinjection
                /// becomes "cmd-injection", and each underscore becomes a hyphen.
                /// </summary>
                public static class cmdinjection_command_backdoors
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.cmd-injection-command-backdoors.mode";
                }

                public static class cmdinjection_semantic_chained_commands
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.cmd-injection-semantic-chained-commands.mode";
                }

                public static class cmdinjection_semantic_dangerous_paths
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.cmd-injection-semantic-dangerous-paths.mode";
                }

                public static class methodtampering
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.method-tampering.mode";
                }

                public static class pathtraversal
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.path-traversal.mode";
                }

                /// <summary>
                /// Here the class pathtraversal_semantic_file_security_bypass becomes the segment
                /// "path-traversal-semantic-file-security-bypass".
                /// </summary>
                public static class pathtraversal_semantic_file_security_bypass
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.path-traversal-semantic-file-security-bypass.mode";
                }

                public static class reflectedxss
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.reflected-xss.mode";
                }

                public static class sqlinjection
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.sql-injection.mode";
                }

                /// <summary>
                /// The four sqlinjection_semantic_* classes all map to "sql-injection-semantic-"
                /// followed by their hyphenated suffix, matching the pattern of the command
                /// injection semantic rules above.
                /// </summary>
                public static class sqlinjection_semantic_chaining
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.sql-injection-semantic-chaining.mode";
                }

                public static class sqlinjection_semantic_dangerous_functions
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.sql-injection-semantic-dangerous-functions.mode";
                }

                public static class sqlinjection_semantic_suspicious_unions
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.sql-injection-semantic-suspicious-unions.mode";
                }

                public static class sqlinjection_semantic_tautologies
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.sql-injection-semantic-tautologies.mode";
                }

                public static class unsafefileupload
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.unsafe-file-upload.mode";
                }

                public static class untrusteddeserialization
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.untrusted-deserialization.mode";
                }

                /// <summary>
                /// xxe has no separator to translate, so here the class name and key segment match.
                /// </summary>
                public static class xxe
                {
                    [ConfigKey("Set the mode of the rule. Value options are `monitor`, `block`, `block_at_perimeter`, or off. Note - If a setting says, \"if blocking is enabled\", the setting can be `block` or `block_at_perimeter`.", typeof(Common.TeamServerMessages.AppCreate.ProtectionMode))]
                    public const string mode = "protect.rules.xxe.mode";
                }
            }

            /// <summary>
            /// The five sample caps are ints, one per outcome. They line up with the five Syslog
            /// severity keys, except that the probed cap is described as limiting ineffective
            /// samples.
            /// </summary>
            public static class samples
            {
                [ConfigKey("Set the maximum number of ineffective samples to send to the Telrario UI.", typeof(int))]
                public const string probed = "protect.samples.probed";

                [ConfigKey("Set the maximum number of Blocked samples to send to the Telrario UI.", typeof(int))]
                public const string blocked = "protect.samples.blocked";

                [ConfigKey("Set the maximum number of Exploited samples to send to the Telrario UI.", typeof(int))]
                public const string exploited = "protect.samples.exploited";

                [ConfigKey("Set the maximum number of Blocked at Perimeter samples to send to the Telrario UI.", typeof(int))]
                public const string blocked_at_perimeter = "protect.samples.blocked_at_perimeter";

                [ConfigKey("Set the maximum number of Suspicious samples to send to the Telrario UI.", typeof(int))]
                public const string suspicious = "protect.samples.suspicious";
            }
        }
        /// <summary>
        /// Keys under "server." override what the agent reports about the host server.
        /// </summary>
        public static class server
        {
            [ConfigKey("Override the reported server name.", typeof(string))]
            public const string name = "server.name";

            /// <summary>
            /// The type is the ServerEnvironment enum from the ServerStartup messages namespace, so
            /// the value is expected to name one of its members.
            /// </summary>
            [ConfigKey("Override the reported server environment.", typeof(Common.TeamServerMessages.ServerStartup.ServerEnvironment))]
            public const string environment = "server.environment";

            [ConfigKey("Apply a list of labels to the server. Labels must be formatted as a comma-delimited list. Example - label1,label2,label3", typeof(string))]
            public const string tags = "server.tags";

            /// <summary>
            /// This is the only key in the server group with version metadata. Both flavour strings
            /// are set while AgentsSupported is left at its default.
            /// </summary>
            [ConfigKey("Override the reported server path.", typeof(string), SupportedAfterCore="1.8.0", SupportedAfterFramework="21.3.1")]
            public const string path = "server.path";
        }
    }
}
