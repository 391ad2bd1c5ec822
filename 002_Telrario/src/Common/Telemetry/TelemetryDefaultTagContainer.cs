/*
 * Builds and caches the dictionary of default telemetry tags, which describe the host OS, the .NET
 * runtime, the build, configured features and the server environment, and separately caches the
 * machine id. GetDefaultTags asks the injected getters and providers for their values, awaits each
 * tag generator in turn, and publishes the finished dictionary as a cache that later calls return
 * unchanged. A config-change subscription made in the constructor keeps the two feature-flag tags
 * in that cache current, and Dispose removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using Telrario.Common.Telemetry.Data.Getters;
using Telrario.Common.Utilities;
using NLog;

namespace Telrario.Common.Telemetry
{
    /// <summary>
    /// Responsible for providing telemetry tags that do not require additional data (more than is required to create the container).
    /// </summary>
    public class TelemetryDefaultTagContainer : ITelemetryDefaultTagContainer, IDisposable
    {
        /// <summary>
        /// Static, so all instances share one logger; it is used only to record version-lookup
        /// failures at debug level.
        /// </summary>
        private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(TelemetryDefaultTagContainer));

        private readonly MachineIdGetter _machineIdGetter;
        private readonly InstallationTypeGetter _installationTypeGetter;
        private readonly IsDockerContainerGetter _isDockerContainerGetter;
        private readonly KernelVersionGetter _kernelVersionGetter;
        private readonly OsBuildVersionGetter _osBuildVersionGetter;
        private readonly OsInformationGetter _osInformationGetter;
        private readonly OsPlatformGetter _osPlatformGetter;
        private readonly ProductTypeGetter _productTypeGetter;
        private readonly IsPublicTelemetryBuild _isPublicBuildGetter;
        private readonly AgentInstallTypeGetter _agentInstallTypeGetter;
        private readonly IRuntimeUtil _runtimeUtil;
        private readonly INetFrameworkVersionProvider _netFrameworkVersionProvider;
        private readonly IProfilerVersionProvider _profilerVersionProvider;
        private readonly IConfiguration _config;
        private readonly ICollection<ITelemetryDefaultTagGenerator> _tagGenerators;
        private readonly ConfigurationFileLocationSourceGetter _configurationFileLocationSourceGetter;

        /// <summary>
        /// Null until the first GetDefaultTags call finishes. After that it is swapped for a new
        /// dictionary rather than edited, so a reference already handed to a caller never changes
        /// under it.
        /// </summary>
        private Dictionary<string, string> _tagsCache;

        /// <summary>
        /// Stays null when the getter returns null, so that case is not cached and the next call
        /// asks the getter again.
        /// </summary>
        private string _machineIdCache;

        public bool AreTagsCached => _tagsCache != null;

        public bool IsMachineIdCached => _machineIdCache != null;

        public TelemetryDefaultTagContainer(
            MachineIdGetter machineIdGetter,
            InstallationTypeGetter installationTypeGetter,
            IsDockerContainerGetter isDockerContainerGetter,
            KernelVersionGetter kernelVersionGetter,
            OsBuildVersionGetter osBuildVersionGetter,
            OsInformationGetter osInformationGetter,
            OsPlatformGetter osPlatformGetter,
            ProductTypeGetter productTypeGetter,
            IsPublicTelemetryBuild isPublicBuildGetter,
            AgentInstallTypeGetter agentInstallTypeGetter,
            IRuntimeUtil runtimeUtil,
            INetFrameworkVersionProvider netFrameworkVersionProvider,
            IProfilerVersionProvider profilerVersionProvider,
            IConfiguration config,
            ICollection<ITelemetryDefaultTagGenerator> tagGenerators,
            ConfigurationFileLocationSourceGetter configurationFileLocationSourceGetter)
        {
            _machineIdGetter = machineIdGetter;
            _installationTypeGetter = installationTypeGetter;
            _isDockerContainerGetter = isDockerContainerGetter;
            _kernelVersionGetter = kernelVersionGetter;
            _osBuildVersionGetter = osBuildVersionGetter;
            _osInformationGetter = osInformationGetter;
            _osPlatformGetter = osPlatformGetter;
            _productTypeGetter = productTypeGetter;
            _isPublicBuildGetter = isPublicBuildGetter;
            _runtimeUtil = runtimeUtil;
            _netFrameworkVersionProvider = netFrameworkVersionProvider;
            _profilerVersionProvider = profilerVersionProvider;
            _config = config;
            // This subscription keeps the instance reachable from the configuration until Dispose
            // removes it.
            _config.ConfigChanged += OnConfigChanged;
            _tagGenerators = tagGenerators;
            _agentInstallTypeGetter = agentInstallTypeGetter;
            _configurationFileLocationSourceGetter = configurationFileLocationSourceGetter;
        }

        /// <summary>
        /// Builds the tag set on a cache miss and returns the shared cached dictionary. Getter and
        /// generator exceptions, including cancellation, propagate without setting the cache, so
        /// the next call rebuilds everything from scratch.
        /// </summary>
        public async Task<IReadOnlyDictionary<string, string>> GetDefaultTags(CancellationToken cancellationToken = default)
        {
            // The linked source is cancelled by either the caller's token or the timeout below. It
            // is disposed in the finally block, including when the cache is hit.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            try
            {
                if (_tagsCache is object)
                {
                    return _tagsCache;
                }

                // Only the awaited generator calls receive this token. The synchronous getters
                // above and below run to completion regardless of it.
                cts.CancelAfter(TimeSpan.FromMinutes(5)); // the agent is required to respond within five minutes - so we should cancel our request when that time has elapsed.

                // The dictionary is finished in a local before it is published, so readers never
                // see a partial set. Boolean values go through ToString and arrive as "True" or
                // "False".
                var tags = new Dictionary<string, string>
                {
                    // The version of this method of retrieving telemetry.
                    {"tagsVersion", "v1"},

                    // Whether the agent is a public build or an internal build - used for dashboard filtering rough parity.
                    {"isPublicBuild", _isPublicBuildGetter.IsPublicBuild().ToString()},

                    // Whether we're running inside of a Docker container.
                    // Required because we have to do a lot of processing on the server-side to determine this
                    // using a different method, so adding this allows us to move the processing to the client-side.
                    {"isDockerContainer", _isDockerContainerGetter.IsDockerContainer().ToString()},

                    // Whether we're running inside of an Azure App Service
                    // Required for parity with the current Security Bridge
                    {"isAzureAppService", _runtimeUtil.AzureEnvironment.ToString()},

                    {"osBuildVersion", _osBuildVersionGetter.GetBuildVersion()},
                    {"osInstallationType", _installationTypeGetter.GetInstallationType()},
                    {"osKernelVersion", _kernelVersionGetter.GetKernelVersion()},
                    {"osPlatform", _osPlatformGetter.GetOsPlatform().ToString()},
                    {"osProductType", _productTypeGetter.GetProductType()},
                    {"dotNetRuntimeType", _runtimeUtil.NetFramework ? "Framework" : "Core"},
                    {"telrarioVersion", VersionUtil.CurrentVersion.ToString()},
                    {"featureAssessEnabled", _config.GetBoolValue("assess.enable").ToString()},
                    {"featureProtectEnabled",_config.GetBoolValue("protect.enable").ToString()},
                    {"teamServerEnvironment", GetTeamServerEnvironment().ToString()},
                    {"agentInstallType", _agentInstallTypeGetter.GetAgentInstallType()},
                    {"configFileLocationSource", _configurationFileLocationSourceGetter.GetConfigurationFileLocationSource()},
                    {"processArchitecture", Environment.Is64BitProcess ? "x64" : "x86"},
                    {"osArchitecture", Environment.Is64BitOperatingSystem ? "x64" : "x86"}
                };

                // The osName and osVersion keys are added only when their values are non-null, so
                // consumers cannot rely on them being present.
                var os = _osInformationGetter.GetOsVersion();

                if (os != null)
                {
                    if (os.Name != null)
                    {
                        tags.Add("osName", os.Name);
                    }

                    if (os.Version != null)
                    {
                        tags.Add("osVersion", os.Version);
                    }
                }

                // On .NET Framework exactly one of two version keys is written, depending on
                // whether the code runs inside the agent service. On Core, the key is written only
                // if a version is known.
                if (_runtimeUtil.NetFramework)
                {
                    // The helper never throws; it yields "Unknown" when the provider returns null
                    // or fails.
                    var version = SafelyFetchDotNetVersionInfo();

                    // Based on the runtime we're using, we want to send different keys.
                    // This isn't a great way to determine this info - so we might want to change the Net Core Profiler to match
                    // what the .NET Framework Profiler does later on (aka: we see some Net Core stuff that's not relevant - whereas
                    // the .NET Framework doesn't
                    if (_runtimeUtil.InsideAgentService)
                    {
                        tags["dotNetFrameworkHighestDetectedVersion"] = version;
                    }
                    else
                    {
                        tags["dotNetFrameworkRuntimeVersion"] = version;
                    }
                }
                else
                {
                    if (_runtimeUtil.NetCoreVersion != null)
                    {
                        tags["dotNetCoreRuntimeVersion"] = _runtimeUtil.NetCoreVersion;
                    }
                }

                var profilerVersion = _profilerVersionProvider.GetVersion();

                if (profilerVersion != null)
                {
                    tags["telrarioProfilerVersion"] = profilerVersion.ToString();
                }

                // Generators are awaited one after another in collection order. If a generator
                // returns a key that is already present, Add throws ArgumentException and the
                // whole call fails uncached.
                foreach (var generator in _tagGenerators)
                {
                    var generatorResults = await generator.CreateTags(cts.Token);
                    foreach (var tag in generatorResults)
                    {
                        tags.Add(tag.Key, tag.Value);
                    }
                }

                // just in case another thread was also filling this out, to avoid a race condition, we'll use the first one available.
                if (_tagsCache is null)
                {
                    // When two concurrent calls both miss the cache, both build tags, but
                    // whichever finishes first wins here. The second call's dictionary is
                    // discarded.
                    _tagsCache = tags;
                }

                // Returning the field rather than the local gives concurrent callers the same
                // published dictionary.
                return _tagsCache;
            }
            finally
            {
                cts.Dispose();
            }
        }

        /// <summary>
        /// Converts both a null result and any exception into "Unknown", so tag building continues
        /// without this version.
        /// </summary>
        private string SafelyFetchDotNetVersionInfo()
        {
            try
            {
                var result = _netFrameworkVersionProvider.GetInstalledVersion();
                if (result is null)
                {
                    return "Unknown";
                }
                return result.ToString();
            }
            catch (Exception ex)
            {
                Logger.Debug($"A handled exception occurred when fetching the runtime version. {ex}");
                return "Unknown";
            }
        }

        /// <summary>
        /// Returns the machine id associated with this machine.
        ///
        /// May be cached as the machine id will never change over the lifetime of the agent.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        public async Task<string> GetMachineId(CancellationToken cancellationToken = default)
        {
            if (_machineIdCache is object)
            {
                return _machineIdCache;
            }

            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            try
            {
                // The token bounds only the asynchronous machine-id fetch, at five minutes or at
                // the caller's cancellation, whichever comes first.
                cts.CancelAfter(TimeSpan.FromMinutes(5)); // the agent is required to respond within five minutes - so we should cancel our request when that time has elapsed.

                if (_machineIdCache is object)
                {
                    return _machineIdCache;
                }

                var machineId = await _machineIdGetter.GetMachineIdAsync(cts.Token);
                _machineIdCache = machineId;
                return _machineIdCache;
            }
            finally
            {
                cts.Dispose();
            }
        }

        /// <summary>
        /// Refreshes only the two feature-flag tags in an existing cache. When nothing is cached
        /// yet it returns early, because the next GetDefaultTags reads both settings fresh anyway.
        /// </summary>
        private void OnConfigChanged(object sender, ConfigValuesChangedEventArgs e)
        {
            var oldTags = _tagsCache;

            if (oldTags is null)
            {
                return;
            }

            // Changes to any other key leave the cache as it is, including the server environment
            // derived from the API URL.
            if (!e.ChangedContainsAny("assess.enable", "protect.enable"))
            {
                return;
            }

            // Copies the dictionary and then swaps the reference, so a caller still enumerating
            // the old dictionary is never disturbed by the edit.
            var newTags = new Dictionary<string, string>(_tagsCache);

            if (e.ChangedContainsAny("assess.enable"))
            {
                // Both flags are tested separately because one event may change either or both
                // keys.
                newTags["featureAssessEnabled"] = _config.GetBoolValue("assess.enable").ToString();
            }

            if (e.ChangedContainsAny("protect.enable"))
            {
                newTags["featureProtectEnabled"] = _config.GetBoolValue("protect.enable").ToString();
            }

            _tagsCache = newTags;
        }

        /// <summary>
        /// Maps the host of the configured API URL to an environment category. The URL must be
        /// absolute; a missing or malformed value gives Error. Host comparisons ignore case, except
        /// the regex.
        /// </summary>
        private TeamServerEnvironment GetTeamServerEnvironment()
        {
            if (!Uri.TryCreate(_config.GetStringValue("api.url"), UriKind.Absolute, out var url))
            {
                return TeamServerEnvironment.Error;
            }

            var host = url.Host;

            // The regex needs exactly three digits after the prefix. A host with four digits there
            // fails this test and, ending in the default SaaS suffix, is classed as Eop further
            // down.
            if (host.Equals("app.saas.example", StringComparison.OrdinalIgnoreCase)
                || host.Equals("app.saas-jp.example", StringComparison.OrdinalIgnoreCase)
                || host.Equals("eval.saas.example", StringComparison.OrdinalIgnoreCase)
                || Regex.IsMatch(host, @"^cs\d{3}\.saas\.example$"))
            {
                return TeamServerEnvironment.SaaSDefault;
            }

            // These checks must come before the broad suffix tests at the end. Otherwise the named
            // hosts that share the SaaS suffix would be classed as Eop.
            if (host.EndsWith(".internal.example", StringComparison.OrdinalIgnoreCase)
                || host.EndsWith(".internal-jp.example", StringComparison.OrdinalIgnoreCase)
                || host.Equals("alpha.saas.example", StringComparison.OrdinalIgnoreCase)
                || host.Equals("apptwo.saas.example", StringComparison.OrdinalIgnoreCase))
            {
                return TeamServerEnvironment.SaaSInternal;
            }

            // Checked before the suffix rule below because this host also ends in the SaaS suffix;
            // in the other order it would be reported as Eop.
            if (host.Equals("ce.saas.example", StringComparison.OrdinalIgnoreCase))
            {
                return TeamServerEnvironment.SaaSCe;
            }

            // Catches every remaining host under either SaaS suffix that no exact rule above
            // matched.
            if (host.EndsWith(".saas.example", StringComparison.OrdinalIgnoreCase)
                || host.EndsWith(".saas-jp.example", StringComparison.OrdinalIgnoreCase))
            {
                return TeamServerEnvironment.Eop;
            }

            // Any valid absolute URL whose host matched none of the rules above lands here.
            return TeamServerEnvironment.SaaSCustom;
        }

        /// <summary>
        /// The tag value is the member name produced by ToString, so renaming a member changes the
        /// value sent in telemetry.
        /// </summary>
        private enum TeamServerEnvironment
        {
            Unknown,
            SaaSDefault,
            SaaSInternal,
            SaaSCe,
            SaaSCustom,
            Eop,
            Error
        }

        /// <summary>
        /// Unsubscribes the handler so config changes no longer rewrite the cache and the
        /// configuration no longer holds a reference to this instance.
        /// </summary>
        public void Dispose()
        {
            _config.ConfigChanged -= OnConfigChanged;
        }
    }
}
