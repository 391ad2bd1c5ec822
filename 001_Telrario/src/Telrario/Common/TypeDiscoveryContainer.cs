namespace Telrario.Common
{
    using Telrario.Common.Autofac;
    using Telrario.Common.Autofac.Conventions;
    using Telrario.Common.Configurations;
    using Telrario.Common.Configurations.Internals;
    using Telrario.Common.Configurations.Internals.Helpers;
    using Telrario.Common.Configurations.Internals.Translators;
    using Telrario.Common.Configurations.Internals.ValueOverriders;
    using Telrario.Common.Configurations.Internals.ValueProviders;
    using Telrario.Common.Configurations.Internals.ValueSources;
    using Telrario.Common.Configurations.Utilities;
    using Telrario.Common.Jobs;
    using Telrario.Common.Logs;
    using Telrario.Common.Logs.Internal.Rules;
    using Telrario.Common.Logs.Internal.Util;
    using Telrario.Common.Platform;
    using Telrario.Common.Processing;
    using Telrario.Common.Registries;
    using Telrario.Common.Serialization;
    using Telrario.Common.SensorsMessages;
    using Telrario.Common.Telemetry;
    using Telrario.Common.Telemetry.Clients;
    using Telrario.Common.Telemetry.Data.Counters;
    using Telrario.Common.Telemetry.Data.Counters.Implementations;
    using Telrario.Common.Telemetry.Data.Counters.Snapshots;
    using Telrario.Common.Telemetry.Data.Getters;
    using Telrario.Common.Telemetry.Services.Exceptions;
    using Telrario.Common.Telemetry.Services.Metrics;
    using Telrario.Common.Utilities;
    using Telrario.Common.Utilities.Caching;
    using Telrario.Common.Wrappers;
    using global::Autofac;
    using global::Autofac.Core;
    using IContractResolver = Newtonsoft.Json.Serialization.IContractResolver;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Contains a hard-coded set of mappings for services to implementations that are discoverable by
    /// <see cref="ResolveDefaultImplementationsServiceAttribute"/>.
    /// </summary>
    public static class TypeDiscoveryContainer
    {
        /// <summary>
        /// Gets default implementations for available services decorated with
        /// <see cref="ResolveDefaultImplementationsServiceAttribute"/>.
        /// </summary>
        public static IReadOnlyDictionary<Type, Type> DefaultServiceImplementations { get; } =
            new Dictionary<Type, Type>()
            {
                { typeof(IScopeFactory), typeof(ScopeFactory) },
                { typeof(IConfiguration), typeof(Configuration) },
                { typeof(IValueConvertersContainer), typeof(ValueConvertersContainer) },
                { typeof(IFrameworkQuirksVersionHelper), typeof(FrameworkQuirksVersionHelper) },
                { typeof(ITranslationBuilder), typeof(TranslationBuilder) },
                { typeof(IChangedKeyMap), typeof(ChangedKeyMap) },
                { typeof(IValueOverridersContainer), typeof(ValueOverridersContainer) },
                { typeof(IValueProvidersContainer), typeof(ValueProvidersContainer) },
                { typeof(IFileConfigValueSource), typeof(FileConfigValueSource) },
                { typeof(IOverrideFileValueSource), typeof(OverrideFileValueSource) },
                { typeof(IYamlParser), typeof(YamlParser) },
                { typeof(IDebounceFactory), typeof(DebounceFactory) },
                { typeof(IDebounceAction), typeof(DebounceAction) },
                { typeof(IDisableAgentPublisher), typeof(DisableAgentPublisher) },
                { typeof(ILogFileNameFormatter), typeof(LogFileNameFormatter) },
                { typeof(ILogFileUniqueId), typeof(LogFileUniqueId) },
                { typeof(ILoggingConfigurationBridge), typeof(LoggingConfigurationBridge) },
                { typeof(ILoggingScopeManager), typeof(LoggingScopeManager) },
                { typeof(ILoggingUtil), typeof(LoggingUtil) },
                { typeof(IAzureAppServerNameProvider), typeof(AzureAppServerNameProvider) },
                { typeof(IProcessingServerManager), typeof(ProcessingServerManager) },
                { typeof(IProcessingServerWorker), typeof(ProcessingServerWorker) },
                { typeof(ITelemetryClientFactory), typeof(TelemetryClientFactory) },
                { typeof(IAgentStartupMetricTracker), typeof(AgentStartupMetricTracker) },
                { typeof(IMetricCounterCollection), typeof(MetricCounterCollection) },
                { typeof(IUniqueIdGetterFactory), typeof(UniqueIdGetterFactory) },
                { typeof(IMetricsCollector), typeof(MetricsCollector) },
                { typeof(ITelemetryDefaultTagContainer), typeof(TelemetryDefaultTagContainer) },
                { typeof(ITelemetryOptOut), typeof(TelemetryOptOut) },
                { typeof(ITelemetryService), typeof(TelemetryService) },
                { typeof(IAgentLangUtil), typeof(AgentLangUtil) },
                { typeof(IAsyncAutoResetEvent), typeof(AsyncAutoResetEvent) },
                { typeof(ITelrarioDirectoryProvider), typeof(TelrarioDirectoryProvider) },
                { typeof(INameFilteringUtil), typeof(NameFilteringUtil) },
                { typeof(IPeriodicTimerEventScheduler), typeof(PeriodicTimerEventScheduler) },
                { typeof(IProfilerVersionProvider), typeof(ProfilerVersionProvider) },
                { typeof(IRuntimeUtil), typeof(RuntimeUtil) },
                { typeof(IConsoleWrap), typeof(ConsoleWrap) },
                { typeof(IDirectoryInfoWrap), typeof(DirectoryInfoWrap) },
                { typeof(IDirectoryWrap), typeof(DirectoryWrap) },
                { typeof(IEnvironmentWrap), typeof(EnvironmentWrap) },
                { typeof(IFileStreamWrap), typeof(FileStreamWrap) },
                { typeof(IFileVersionInfoWrap), typeof(FileVersionInfoWrap) },
                { typeof(IFileWatcherWrap), typeof(FileWatcherWrap) },
                { typeof(IFileWrap), typeof(FileWrap) },
                { typeof(IMarshalWrap), typeof(MarshalWrap) },
                { typeof(IProcessModuleCollectionWrap), typeof(ProcessModuleCollectionWrap) },
                { typeof(IProcessWrap), typeof(ProcessWrap) },
                { typeof(IProcessModuleWrap), typeof(ProcessModuleWrap) },
                { typeof(IProcessInfo), typeof(ProcessInfo) },
                { typeof(IRegistryKeyWrap), typeof(RegistryKeyWrap) },
                { typeof(IRegistryWrap), typeof(RegistryWrap) },
                { typeof(IStopwatchWrapFactory), typeof(StopwatchWrapFactory) },
                { typeof(IStopwatchWrap), typeof(StopwatchWrap) },
                { typeof(ITaskWrap), typeof(TaskWrap) },
                { typeof(IThreadPoolWrap), typeof(ThreadPoolWrap) },
            };

        /// <summary>
        /// Gets all available service mappings.
        /// </summary>
        public static IReadOnlyDictionary<Type, IReadOnlyCollection<Type>> ServiceImplementations { get; } =
            new Dictionary<Type, IReadOnlyCollection<Type>>()
        {
            {
                typeof(IRegistrationSource),
                new HashSet<Type>()
                {
                    typeof(ResolveDefaultImplementationsSource),
                }
            },
            {
                typeof(IScopeFactory),
                new HashSet<Type>()
                {
                    typeof(ScopeFactory),
                }
            },
            {
                typeof(IConfiguration),
                new HashSet<Type>()
                {
                    typeof(Configuration),
                }
            },
            {
                typeof(IModule),
                new HashSet<Type>()
                {
                    typeof(ConfigurationRegistry),
                    typeof(CommonRegistry),
                    typeof(TelemetryRegistry),
                }
            },
            {
                typeof(IValueConvertersContainer),
                new HashSet<Type>()
                {
                    typeof(ValueConvertersContainer),
                }
            },
            {
                typeof(IFrameworkQuirksVersionHelper),
                new HashSet<Type>()
                {
                    typeof(FrameworkQuirksVersionHelper),
                }
            },
            {
                typeof(ITranslationBuilder),
                new HashSet<Type>()
                {
                    typeof(TranslationBuilder),
                }
            },
            {
                typeof(IChangedKeyMap),
                new HashSet<Type>()
                {
                    typeof(ChangedKeyMap),
                }
            },
            {
                typeof(ITranslator),
                new HashSet<Type>()
                {
                    typeof(ChangedKeyTranslator),
                    typeof(CommonConfigTranslator),
                    typeof(EnvironmentalTranslator),
                    typeof(SystemConfigurationConfigTranslator),
                }
            },
            {
                typeof(IValueOverridersContainer),
                new HashSet<Type>()
                {
                    typeof(ValueOverridersContainer),
                }
            },
            {
                typeof(IValueProvidersContainer),
                new HashSet<Type>()
                {
                    typeof(ValueProvidersContainer),
                }
            },
            {
                typeof(IValueProvider),
                new HashSet<Type>()
                {
                    typeof(DefaultValueProvider),
                    typeof(EnvironmentValueProvider),
                    typeof(FileConfigValueProvider),
                    typeof(InternalValueProvider),
                    typeof(OverrideFileValueProvider),
                }
            },
            {
                typeof(IValueSource),
                new HashSet<Type>()
                {
                    typeof(DefaultValueSource),
                    typeof(FileConfigValueSource),
                    typeof(InternalConfigValueSource),
                    typeof(OverrideFileValueSource),
                }
            },
            {
                typeof(IFileConfigValueSource),
                new HashSet<Type>()
                {
                    typeof(FileConfigValueSource),
                }
            },
            {
                typeof(IOverrideFileValueSource),
                new HashSet<Type>()
                {
                    typeof(OverrideFileValueSource),
                }
            },
            {
                typeof(IYamlParser),
                new HashSet<Type>()
                {
                    typeof(YamlParser),
                }
            },
            {
                typeof(IDebounceFactory),
                new HashSet<Type>()
                {
                    typeof(DebounceFactory),
                }
            },
            {
                typeof(IDebounceAction),
                new HashSet<Type>()
                {
                    typeof(DebounceAction),
                }
            },
            {
                typeof(IDisableAgentPublisher),
                new HashSet<Type>()
                {
                    typeof(DisableAgentPublisher),
                }
            },
            {
                typeof(IBackgroundJob),
                new HashSet<Type>()
                {
                    typeof(UptimeJob),
                    typeof(CounterRefreshJob),
                    typeof(ReportCountersJob),
                    typeof(TelemetryDisclaimerJob),
                }
            },
            {
                typeof(ILoggerRuleConvention),
                new HashSet<Type>()
                {
                    typeof(CircularBufferRuleConvention),
                    typeof(CommunicationRuleConvention),
                    typeof(DetailedFindingsRuleConvention),
                    typeof(ExceptionTelemetryRuleConvention),
                    typeof(GlobalLoggerRuleConvention),
                    typeof(InsightsRuleConvention),
                    typeof(LogSuppressionRuleConvention),
                }
            },
            {
                typeof(ILogFileNameFormatter),
                new HashSet<Type>()
                {
                    typeof(LogFileNameFormatter),
                }
            },
            {
                typeof(ILogFileUniqueId),
                new HashSet<Type>()
                {
                    typeof(LogFileUniqueId),
                }
            },
            {
                typeof(ILoggingConfigurationBridge),
                new HashSet<Type>()
                {
                    typeof(LoggingConfigurationBridge),
                }
            },
            {
                typeof(ILoggingScopeManager),
                new HashSet<Type>()
                {
                    typeof(LoggingScopeManager),
                }
            },
            {
                typeof(ILoggingUtil),
                new HashSet<Type>()
                {
                    typeof(LoggingUtil),
                }
            },
            {
                typeof(IAzureAppServerNameProvider),
                new HashSet<Type>()
                {
                    typeof(AzureAppServerNameProvider),
                }
            },
            {
                typeof(IProcessingServer),
                new HashSet<Type>()
                {
                    typeof(BackgroundJobProcessingServer),
                    typeof(MetricsProcessingServer),
                }
            },
            {
                typeof(IProcessingServerManager),
                new HashSet<Type>()
                {
                    typeof(ProcessingServerManager),
                }
            },
            {
                typeof(IProcessingServerWorker),
                new HashSet<Type>()
                {
                    typeof(ProcessingServerWorker),
                }
            },
            {
                typeof(ISensorMessage),
                new HashSet<Type>()
                {
                    typeof(TrayAppUpdate),
                }
            },
            {
                typeof(IContractResolver),
                new HashSet<Type>()
                {
                    typeof(TelrarioJsonContractResolver),
                }
            },
            {
                typeof(ITelemetryClientFactory),
                new HashSet<Type>()
                {
                    typeof(TelemetryClientFactory),
                }
            },
            {
                typeof(IMetricCounter),
                new HashSet<Type>()
                {
                    typeof(ProfilerInitializationCounter),
                    typeof(SensorInitializationCounter),
                    typeof(FirstRequestCounter),
                    typeof(ExceptionReportCounters.Sent),
                    typeof(ExceptionReportCounters.Dropped),
                    typeof(ExceptionReportCounters.DuplicateException),
                    typeof(ProcessUptimeCounter),
                    typeof(ProcessMemoryPagedCounter),
                    typeof(ProcessMemoryPhysicalCounter),
                    typeof(ProcessProcessorCounter),
                    typeof(GcCommittedBytesCounter),
                    typeof(GcReservedBytesCounter),
                    typeof(SemanticSqlInjectionCache.Hits),
                    typeof(SemanticSqlInjectionCache.Misses),
                }
            },
            {
                typeof(IAgentStartupMetricTracker),
                new HashSet<Type>()
                {
                    typeof(AgentStartupMetricTracker),
                }
            },
            {
                typeof(IMetricCounterCollection),
                new HashSet<Type>()
                {
                    typeof(MetricCounterCollection),
                }
            },
            {
                typeof(IUniqueIdGetter),
                new HashSet<Type>()
                {
                    typeof(AzureUniqueIdGetter),
                    typeof(MacAddressGetter),
                }
            },
            {
                typeof(IUniqueIdGetterFactory),
                new HashSet<Type>()
                {
                    typeof(UniqueIdGetterFactory),
                }
            },
            {
                typeof(IMetricsCollector),
                new HashSet<Type>()
                {
                    typeof(MetricsCollector),
                }
            },
            {
                typeof(ITelemetryDefaultTagContainer),
                new HashSet<Type>()
                {
                    typeof(TelemetryDefaultTagContainer),
                }
            },
            {
                typeof(ITelemetryOptOut),
                new HashSet<Type>()
                {
                    typeof(TelemetryOptOut),
                }
            },
            {
                typeof(ITelemetryService),
                new HashSet<Type>()
                {
                    typeof(TelemetryService),
                }
            },
            {
                typeof(IAgentLangUtil),
                new HashSet<Type>()
                {
                    typeof(AgentLangUtil),
                }
            },
            {
                typeof(IAsyncAutoResetEvent),
                new HashSet<Type>()
                {
                    typeof(AsyncAutoResetEvent),
                }
            },
            {
                typeof(ICache<,>),
                new HashSet<Type>()
                {
                    typeof(LfuCache<,>),
                }
            },
            {
                typeof(ITelrarioDirectoryProvider),
                new HashSet<Type>()
                {
                    typeof(TelrarioDirectoryProvider),
                }
            },
            {
                typeof(INameFilteringUtil),
                new HashSet<Type>()
                {
                    typeof(NameFilteringUtil),
                }
            },
            {
                typeof(INetFrameworkVersionProvider),
                new HashSet<Type>()
                {
                    typeof(NetFrameworkInProcessVersionProvider),
                }
            },
            {
                typeof(IPeriodicTimerEventScheduler),
                new HashSet<Type>()
                {
                    typeof(PeriodicTimerEventScheduler),
                }
            },
            {
                typeof(IProfilerVersionProvider),
                new HashSet<Type>()
                {
                    typeof(ProfilerVersionProvider),
                }
            },
            {
                typeof(IRuntimeUtil),
                new HashSet<Type>()
                {
                    typeof(RuntimeUtil),
                }
            },
            {
                typeof(IConsoleWrap),
                new HashSet<Type>()
                {
                    typeof(ConsoleWrap),
                }
            },
            {
                typeof(IDirectoryInfoWrap),
                new HashSet<Type>()
                {
                    typeof(DirectoryInfoWrap),
                }
            },
            {
                typeof(IDirectoryWrap),
                new HashSet<Type>()
                {
                    typeof(DirectoryWrap),
                }
            },
            {
                typeof(IEnvironmentWrap),
                new HashSet<Type>()
                {
                    typeof(EnvironmentWrap),
                }
            },
            {
                typeof(IFileStreamWrap),
                new HashSet<Type>()
                {
                    typeof(FileStreamWrap),
                }
            },
            {
                typeof(IFileVersionInfoWrap),
                new HashSet<Type>()
                {
                    typeof(FileVersionInfoWrap),
                }
            },
            {
                typeof(IFileWatcherWrap),
                new HashSet<Type>()
                {
                    typeof(FileWatcherWrap),
                }
            },
            {
                typeof(IFileWrap),
                new HashSet<Type>()
                {
                    typeof(FileWrap),
                }
            },
            {
                typeof(IMarshalWrap),
                new HashSet<Type>()
                {
                    typeof(MarshalWrap),
                }
            },
            {
                typeof(IProcessModuleCollectionWrap),
                new HashSet<Type>()
                {
                    typeof(ProcessModuleCollectionWrap),
                }
            },
            {
                typeof(IProcessWrap),
                new HashSet<Type>()
                {
                    typeof(ProcessWrap),
                }
            },
            {
                typeof(IProcessModuleWrap),
                new HashSet<Type>()
                {
                    typeof(ProcessModuleWrap),
                }
            },
            {
                typeof(IProcessInfo),
                new HashSet<Type>()
                {
                    typeof(ProcessInfo),
                }
            },
            {
                typeof(IRegistryKeyWrap),
                new HashSet<Type>()
                {
                    typeof(RegistryKeyWrap),
                }
            },
            {
                typeof(IRegistryWrap),
                new HashSet<Type>()
                {
                    typeof(RegistryWrap),
                }
            },
            {
                typeof(IStopwatchWrapFactory),
                new HashSet<Type>()
                {
                    typeof(StopwatchWrapFactory),
                }
            },
            {
                typeof(IStopwatchWrap),
                new HashSet<Type>()
                {
                    typeof(StopwatchWrap),
                }
            },
            {
                typeof(ITaskWrap),
                new HashSet<Type>()
                {
                    typeof(TaskWrap),
                }
            },
            {
                typeof(IThreadPoolWrap),
                new HashSet<Type>()
                {
                    typeof(ThreadPoolWrap),
                }
            }
        };
    }
}
