/*
 * Builds and caches telemetry tags describing the host OS, the .NET runtime, product settings and
 * the team server environment, and separately caches a machine id. GetDefaultTags fills a
 * dictionary from the injected getters, optional OS, runtime and profiler values and every extra
 * tag generator, then stores it in _tagsCache so later calls return it without rebuilding. The
 * constructor subscribes to configuration changes so that OnConfigChanged can swap in a copy with
 * refreshed assess/protect flags, and Dispose removes that subscription. GetMachineId caches the
 * result of one async lookup in the same way.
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
  public class TelemetryDefaultTagContainer : ITelemetryDefaultTagContainer, IDisposable
  {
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

    // null denotes "not cached"
    private Dictionary<string, string> _tagsCache = null;
    /// <summary>
    /// Nothing in this class resets _tagsCache to null (OnConfigChanged only replaces it with
    /// another dictionary), so once true this stays true.
    /// </summary>
    public bool AreTagsCached => _tagsCache != null;

    private string _machineIdCache = null;
    /// <summary>
    /// A null result from the machine id getter leaves this false, so the next GetMachineId call
    /// runs the lookup again.
    /// </summary>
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
      _agentInstallTypeGetter = agentInstallTypeGetter;
      _runtimeUtil = runtimeUtil;
      _netFrameworkVersionProvider = netFrameworkVersionProvider;
      _profilerVersionProvider = profilerVersionProvider;
      _config = config;
      _tagGenerators = tagGenerators;
      _configurationFileLocationSourceGetter = configurationFileLocationSourceGetter;
      // The config object keeps a reference to this instance through the handler until Dispose
      // unsubscribes.
      config.ConfigChanged += OnConfigChanged;
    }

    public async Task<IReadOnlyDictionary<string, string>> GetDefaultTags(CancellationToken cancellationToken = default)
    {
      if (_tagsCache != null)
      {
        // Returns the same dictionary instance each time until OnConfigChanged replaces it.
        return _tagsCache;
      }

      using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
      // The linked token ends at the caller's cancellation or after five minutes, whichever comes
      // first; it is only passed to the tag generators below, not to the synchronous getters.
      cts.CancelAfter(TimeSpan.FromMinutes(5));

      // Collection-initializer entries use Add, so two entries with the same key would throw and
      // no cache would be stored.
      var newTagsCache = new Dictionary<string, string>
      {
        { "tagsVersion", "v1" }, // add a version number in case we need to change the tags later
        { "isPublicBuild", _isPublicBuildGetter.IsPublicBuild().ToString() },
        { "isDockerContainer", _isDockerContainerGetter.IsDockerContainer().ToString() },
        { "isAzureAppService", _runtimeUtil.AzureEnvironment.ToString() },
        { "osBuildVersion", _osBuildVersionGetter.GetBuildVersion() },
        { "osInstallationType", _installationTypeGetter.GetInstallationType() },
        { "osKernelVersion", _kernelVersionGetter.GetKernelVersion() },
        { "osPlatform", _osPlatformGetter.GetOsPlatform().ToString() },
        { "osProductType", _productTypeGetter.GetProductType() },
        { "dotNetRuntimeType", (_runtimeUtil.NetFramework ? "Framework" : "Core") },
        { "telrarioVersion", VersionUtil.CurrentVersion.ToString() },
        { "featureAssessEnabled", _config.GetBoolValue("assess.enable").ToString() },
        { "featureProtectEnabled", _config.GetBoolValue("protect.enable").ToString() },
        { "teamServerEnvironment", GetTeamServerEnvironment().ToString() },
        { "agentInstallType", _agentInstallTypeGetter.GetAgentInstallType() },
        { "configFileLocationSource", _configurationFileLocationSourceGetter.GetConfigurationFileLocationSource() },
        { "processArchitecture", (Environment.Is64BitProcess ? "x64" : "x86") },
        { "osArchitecture", (Environment.Is64BitOperatingSystem ? "x64" : "x86") }
      };

      var osInformation = _osInformationGetter.GetOsVersion();

      // osName and osVersion are added only when present, so consumers cannot rely on these keys
      // existing.
      if (osInformation != null)
      {
        if (osInformation.Name != null)
        {
          newTagsCache.Add("osName", osInformation.Name);
        }

        if (osInformation.Version != null)
        {
          newTagsCache.Add("osVersion", osInformation.Version);
        }
      }

      if (_runtimeUtil.NetFramework)
      {
        var version = SafelyFetchDotNetVersionInfo();

        // The key depends on whether code runs inside the agent service, but the value comes from
        // the same call either way and is "Unknown" when it cannot be read.
        var versionKey = _runtimeUtil.InsideAgentService
          ? "dotNetFrameworkHighestDetectedVersion"
          : "dotNetFrameworkRuntimeVersion";

        // Indexer assignment rather than Add, so this step cannot throw on an existing key.
        newTagsCache[versionKey] = version;
      }
      else if (_runtimeUtil.NetCoreVersion != null)
      {
        newTagsCache["dotNetCoreRuntimeVersion"] = _runtimeUtil.NetCoreVersion;
      }

      var profilerVersion = _profilerVersionProvider.GetVersion();
      if (profilerVersion != null)
      {
        newTagsCache["telrarioProfilerVersion"] = profilerVersion.ToString();
      }

      // Generators run one after another in collection order. If a generator returns a key that
      // already exists, Add throws ArgumentException, _tagsCache stays unset, and the next call
      // rebuilds everything.
      foreach (var tagGenerator in _tagGenerators)
      {
        var extraTags = await tagGenerator.CreateTags(cts.Token);

        foreach (var kvp in extraTags)
        {
          newTagsCache.Add(kvp.Key, kvp.Value);
        }
      }

      // If an overlapping call already stored a dictionary, that one is kept and returned, and
      // this call's result is discarded.
      _tagsCache ??= newTagsCache;
      return _tagsCache;
    }

    /// <summary>
    /// Never throws: a null version or any exception yields "Unknown", with the exception logged at
    /// debug level.
    /// </summary>
    private string SafelyFetchDotNetVersionInfo()
    {
      try
      {
        var version = _netFrameworkVersionProvider.GetInstalledVersion();
        return version?.ToString() ?? "Unknown";
      }
      catch (Exception e)
      {
        Logger.Debug($"A handled exception occurred when fetching the runtime version. {e}");
        return "Unknown";
      }
    }

    public async Task<string> GetMachineId(CancellationToken cancellationToken = default)
    {
      if (_machineIdCache != null)
      {
        return _machineIdCache;
      }

      using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
      cts.CancelAfter(TimeSpan.FromMinutes(5));

      // Overlapping callers can all reach this point and each await the getter; the last
      // assignment wins.
      if (_machineIdCache == null)
      {
        var machineId = await _machineIdGetter.GetMachineIdAsync(cts.Token);
        _machineIdCache = machineId;
      }

      return _machineIdCache;
    }

    private void OnConfigChanged(object sender, ConfigValuesChangedEventArgs e)
    {
      // Currently, toggling assess/protect will enable/disable endpoints.
      // That is reflected on the Agent side with tags; therefore clearing the cache is necessary.
      const string assessTag = "assess.enable";
      const string protectTag = "protect.enable";

      const string assessTelemetryTag = "featureAssessEnabled";
      const string protectTelemetryTag = "featureProtectEnabled";

      // With no cache yet, nothing needs patching because the first build reads both flags from
      // config directly.
      var copy = _tagsCache;
      if (copy == null || // if the cache is null, then next caching attempt will update the values
          !e.ChangedContainsAny(assessTag, protectTag))
      {
        return;
      }

      // The new dictionary replaces the reference instead of the existing one being modified, so a
      // caller still holding an earlier result keeps stable values while enumerating it.
      var updatedCache = new Dictionary<string, string>(_tagsCache);

      if (e.ChangedContainsAny(assessTag))
      {
        // Only flags named in the event are rewritten; if only "protect.enable" changed,
        // featureProtectEnabled is refreshed and featureAssessEnabled keeps its cached value.
        updatedCache[assessTelemetryTag] = _config.GetBoolValue(assessTag).ToString();
      }

      if (e.ChangedContainsAny(protectTag))
      {
        updatedCache[protectTelemetryTag] = _config.GetBoolValue(protectTag).ToString();
      }

      _tagsCache = updatedCache;
    }

    /// <summary>
    /// The member name, via ToString, becomes the teamServerEnvironment tag value, so renaming a
    /// member changes the reported telemetry.
    /// </summary>
    private enum TeamServerEnvironment
    {
      Unknown = 0,
      SaaSDefault,
      SaaSInternal,
      SaaSCe,
      SaaSCustom,
      Eop,
      Error
    }

    private TeamServerEnvironment GetTeamServerEnvironment()
    {
      // A missing, empty or relative api.url cannot form an absolute Uri and is reported as Error.
      if (!Uri.TryCreate(_config.GetStringValue("api.url"), UriKind.Absolute, out var teamServerUri))
      {
        return TeamServerEnvironment.Error;
      }
      // Checks run from the most specific to the most general, so exact and pattern matches must
      // stay ahead of the suffix checks below. For example, "alpha.saas-vendor.example" is
      // SaaSInternal, while "other.saas-vendor.example" falls through to SaaSCustom.
      var host = teamServerUri.Host;

      // Internal Environments (internal recognized URLs to track from the API URL)
      if (host.Equals("app.saas-vendor.example", StringComparison.OrdinalIgnoreCase) ||
          host.Equals("app.saas-vendor-jp.example", StringComparison.OrdinalIgnoreCase) ||
          host.Equals("eval.saas-vendor.example", StringComparison.OrdinalIgnoreCase) ||
          Regex.IsMatch(host, @"^cs\d{3}\.saas-vendor\.example$"))
      {
        return TeamServerEnvironment.SaaSDefault;
      }
      // Any host under the internal-vendor domains counts as internal, whatever its subdomain.
      if (host.EndsWith(".internal-vendor.example", StringComparison.OrdinalIgnoreCase) ||
          host.EndsWith(".internal-vendor-jp.example", StringComparison.OrdinalIgnoreCase) ||
          host.Equals("alpha.saas-vendor.example", StringComparison.OrdinalIgnoreCase) ||
          host.Equals("apptwo.saas-vendor.example", StringComparison.OrdinalIgnoreCase))
      {
        return TeamServerEnvironment.SaaSInternal;
      }
      if (host.Equals("ce.saas-vendor.example", StringComparison.OrdinalIgnoreCase))
      {
        return TeamServerEnvironment.SaaSCe;
      }

      // Default domains. If a new node is added, the general match will fail if it doesn't match the rules above.
      if (host.EndsWith(".saas-vendor.example", StringComparison.OrdinalIgnoreCase) ||
          host.EndsWith(".saas-vendor-jp.example", StringComparison.OrdinalIgnoreCase))
      {
        return TeamServerEnvironment.SaaSCustom;
      }

      // Typically based on on-premises URLs
      return TeamServerEnvironment.Eop;
    }

    public void Dispose()
    {
      // Only detaches the config handler; both caches keep their values, and a later config change
      // no longer updates the tag cache.
      _config.ConfigChanged -= OnConfigChanged;
    }
  }
}
