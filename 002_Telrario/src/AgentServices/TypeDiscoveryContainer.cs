using System;
using System.Collections.Generic;
using Autofac.Core;
using Telrario.AgentServices.AppManager;
#if IIS_SERVER_API
using Telrario.AgentServices.AppManager.ServerApiWrapper;
#endif
using Telrario.AgentServices.Jobs;
using Telrario.AgentServices.Logs;
using Telrario.AgentServices.Model;
using Telrario.AgentServices.Pipes;
using Telrario.AgentServices.Pipes.Messages;
using Telrario.AgentServices.Pipes.Security;
using Telrario.AgentServices.Registries;
using Telrario.AgentServices.Remote;
using Telrario.AgentServices.SystemMetrics;
using Telrario.AgentServices.Telemetry.Metrics.Counters;
using Telrario.AgentServices.TeamServer;
using Telrario.AgentServices.Utilities;
using Telrario.Common.Logs;
using Telrario.Common.Processing;
using Telrario.Common.Telemetry.Data.Counters;
using Telrario.Common.Utilities;
using Telrario.RemoteServices;
using Telrario.TeamServer;
using Telrario.TeamServer.Interfaces;

namespace Telrario.AgentServices
{
    public static class TypeDiscoveryContainer
    {
        public static IReadOnlyDictionary<Type, Type> DefaultServiceImplementations { get; } = new Dictionary<Type, Type>
        {
            { typeof(IApplicationDefinitionFactory), typeof(ApplicationDefinitionFactory) },
            { typeof(IApplicationNameCache), typeof(ApplicationNameCache) },
            { typeof(ITelrarioAppManager), typeof(TelrarioAppManager) },
#if IIS_SERVER_API
            { typeof(IIIS7ServerManagerHelper), typeof(IIS7ServerManagerHelper) },
            { typeof(IIISFullAppListWatcher), typeof(IISFullAppListWatcher) },
            { typeof(IServerManagerFactory), typeof(ServerManagerFactory) },
#endif
            { typeof(IEventLogger), typeof(EventLogger) },
            { typeof(IMessageProcessor), typeof(MessageProcessor) },
            { typeof(IMessageReader), typeof(MessageReader) },
            { typeof(IAppChildDirectoriesRequestHandler), typeof(AppChildDirectoriesRequestHandler) },
            { typeof(IProfilerStatusMessageHandler), typeof(ProfilerStatusMessageHandler) },
            { typeof(ITrayAppUpdateMessageHandler), typeof(TrayAppUpdateMessageHandler) },
            { typeof(INamedPipeServer), typeof(NamedPipeServer) },
            { typeof(INamedPipeServerStreamFactory), typeof(NamedPipeServerStreamFactory) },
            { typeof(INamedPipeServerStreamWrapper), typeof(NamedPipeServerStreamWrapper) },
            { typeof(IPrivilegeHelper), typeof(PrivilegeHelper) },
            { typeof(IPlatformDetector), typeof(PlatformDetector) },
            { typeof(IRemoteTrayController), typeof(RemoteTrayController) },
            { typeof(IRemoteTrayService), typeof(RemoteTrayService) },
            { typeof(IServiceData), typeof(ServiceData) },
            { typeof(ILogicalDiskInfo), typeof(LogicalDiskInfo) },
            { typeof(ISystemMetricsChangeTracker), typeof(SystemMetricsChangeTracker) },
            { typeof(ISystemMetricsEvaluator), typeof(SystemMetricsEvaluator) },
            { typeof(ISystemMetricsProvider), typeof(SystemMetricsProvider) },
            { typeof(IConfigurationManagerWrap), typeof(ConfigurationManagerWrap) },
            { typeof(INetFrameworkVersionProvider), typeof(NetFrameworkVersionProvider) },
        };

        public static IReadOnlyDictionary<Type, IReadOnlyCollection<Type>> ServiceImplementations { get; } = new Dictionary<Type, IReadOnlyCollection<Type>>
        {
            { typeof(IApplicationDefinitionFactory), new HashSet<Type> { typeof(ApplicationDefinitionFactory) } },
            { typeof(IApplicationNameCache), new HashSet<Type> { typeof(ApplicationNameCache) } },
            { typeof(ITelrarioAppManager), new HashSet<Type>{ typeof(TelrarioAppManager) } },
#if IIS_SERVER_API
            { typeof(IIIS7ServerManagerHelper), new HashSet<Type> { typeof(IIS7ServerManagerHelper) } },
            { typeof(IIISFullAppListWatcher), new HashSet<Type> { typeof(IISFullAppListWatcher) } },
            { typeof(IApplicationPool), new HashSet<Type> { typeof(ApplicationPoolWrapper) } },
            { typeof(IApplication), new HashSet<Type> { typeof(ApplicationWrapper) } },
            { typeof(IServerManagerFactory), new HashSet<Type> { typeof(ServerManagerFactory) } },
            { typeof(IServerManager), new HashSet<Type> { typeof(ServerManagerWrapper) } },
            { typeof(ISite), new HashSet<Type> { typeof(SiteWrapper) } },
            { typeof(IVirtualDirectory), new HashSet<Type> { typeof(VirtualDirectoryWrapper) } },
#endif

            // Including all disparate background jobs and processing servers.
            { typeof(IBackgroundJob), new HashSet<Type> { typeof(MemoryLeakDetectionJob), typeof(SystemMetricsJob), typeof(IisServerTelemetryCollectionJob) } },
            { typeof(IProcessingServer), new HashSet<Type> { typeof(PopulateServerSupplementalDataProcessingServer), typeof(RemoteTrayHostProcessingServer) } },

            { typeof(IEventLogger), new HashSet<Type> { typeof(EventLogger) } },
            { typeof(IRequestServerInfo), new HashSet<Type> { typeof(ServerDefinition) } },
            { typeof(IMessageProcessor), new HashSet<Type> { typeof(MessageProcessor) } },
            { typeof(IMessageReader), new HashSet<Type> { typeof(MessageReader) } },
            { typeof(IAppChildDirectoriesRequestHandler), new HashSet<Type> { typeof(AppChildDirectoriesRequestHandler) } },
            { typeof(IProfilerStatusMessageHandler), new HashSet<Type> { typeof(ProfilerStatusMessageHandler) } },
            { typeof(ITrayAppUpdateMessageHandler), new HashSet<Type> { typeof(TrayAppUpdateMessageHandler) } },
            { typeof(INamedPipeServer), new HashSet<Type> { typeof(NamedPipeServer) } },
            { typeof(INamedPipeServerStreamFactory), new HashSet<Type> { typeof(NamedPipeServerStreamFactory) } },
            { typeof(INamedPipeServerStreamWrapper), new HashSet<Type> { typeof(NamedPipeServerStreamWrapper) } },
            { typeof(IPrivilegeHelper), new HashSet<Type> { typeof(PrivilegeHelper) } },
            { typeof(IPlatformDetector), new HashSet<Type> { typeof(PlatformDetector) } },
            { typeof(IModule), new HashSet<Type> { typeof(AgentServicesRegistry) } },
            { typeof(IRemoteTrayController), new HashSet<Type> { typeof(RemoteTrayController) } },
            { typeof(IRemoteTrayService), new HashSet<Type> { typeof(RemoteTrayService) } },
            { typeof(IServiceData), new HashSet<Type> { typeof(ServiceData) } },
            { typeof(ILogicalDiskInfo), new HashSet<Type> { typeof(LogicalDiskInfo) } },
            { typeof(ISystemMetricsChangeTracker), new HashSet<Type> { typeof(SystemMetricsChangeTracker) } },
            { typeof(ISystemMetricsEvaluator), new HashSet<Type> { typeof(SystemMetricsEvaluator) } },
            { typeof(ISystemMetricsProvider), new HashSet<Type> { typeof(SystemMetricsProvider) } },
            { typeof(ITeamServerConnectionStatus), new HashSet<Type> { typeof(RemoteTrayConnectionStatus) } },

            // Including all the disparate metric counters.
            { typeof(IMetricCounter), new HashSet<Type>
                {
                    typeof(IisServerTotalApplicationCounter),
                    typeof(IisServerTotalAnalyzedApplicationCounter),
                    typeof(IisServerClr4ApplicationCounter),
                    typeof(IisServerClr2ApplicationCounter),
                    typeof(IisServerTotalAppPoolCounter),
                    typeof(IisServerTotalAppPoolWithAgentCounter),
                    typeof(IisServerClr4AppPoolCounter),
                    typeof(IisServerClr2AppPoolCounter),
                    typeof(IisServerMaxApplicationsPerAppPoolCounter),
                    typeof(IisServerMedianApplicationsPerAppPoolCounter),
                    typeof(IisServerMinApplicationsPerAppPoolCounter),
                }
            },

            { typeof(IConfigurationManagerWrap), new HashSet<Type> { typeof(ConfigurationManagerWrap) } },
            { typeof(INetFrameworkVersionProvider), new HashSet<Type> { typeof(NetFrameworkVersionProvider) } },
        };
    }
}
