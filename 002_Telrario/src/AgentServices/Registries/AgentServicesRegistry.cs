/*
 * Builds the agent service's Autofac container: the shared registries are added first, then the
 * manager, tray, app-manager and name-cache types are registered, mostly as single instances.
 * Metric counters, processing servers and background jobs are then found by scanning
 * TypeDiscoveryContainer.ServiceImplementations, and the default implementations from the same
 * container are registered last.
 */
namespace Telrario.AgentServices.Registries
{
    using Autofac;
    using Autofac.Builder;
    using Telrario.AgentServices.AppManager;
    using Telrario.AgentServices.Remote;
    using Telrario.AgentServices.TeamServer;
    using Telrario.Common.Autofac;
    using Telrario.Common.Registries;
    using Telrario.Common.Telemetry.Data.Counters;
    using Telrario.RemoteServices;
    using Telrario.RemoteServices.Registries;
    using Telrario.TeamServer;
    using Telrario.TeamServer.Registries;
    using Telrario.Common.Configurations;
    using Common.Processing;
    using Common.Autofac.Conventions;
    // Telrario.RemoteServices, imported above, has a TypeDiscoveryContainer of its own.
    using TypeDiscoveryContainer = Telrario.AgentServices.TypeDiscoveryContainer;

    public class AgentServicesRegistry : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .AddRegistry<CommonRegistry>()
                .AddRegistry<ConfigurationRegistry>()
                .AddRegistry<TeamServerRegistry>()
                .AddRegistry<MediatorRegistry>()
                .AddRegistry<TelemetryRegistry>()
                .AddRegistry<RemoteServicesRegistry>();

            // No SingleInstance here, so under Autofac's default lifetime each resolution of
            // ITeamServerConnectionStatus creates a new RemoteTrayConnectionStatus.
            builder.RegisterType<RemoteTrayConnectionStatus>().As<ITeamServerConnectionStatus>();
            builder.RegisterType<ServiceManager>().AsSelf().SingleInstance();
            builder.RegisterType<ServiceManagerState>().AsSelf().SingleInstance();
            builder.RegisterType<ServiceManagerHost>().AsSelf().SingleInstance();
            builder.RegisterType<ServiceData>().As<IServiceData>().SingleInstance();
            builder.RegisterType<TelrarioAppManager>().As<ITelrarioAppManager>().SingleInstance();
            builder.RegisterType<RemoteTrayController>().As<IRemoteTrayController>().SingleInstance();
            // Exposed both as IRemoteTrayService and as its concrete type; with SingleInstance,
            // both resolve to the same object.
            builder.RegisterType<RemoteTrayService>().As<IRemoteTrayService>().SingleInstance().AsSelf();
            builder.RegisterType<ApplicationNameCache>().As<IApplicationNameCache>().SingleInstance();
            // Each discovered counter type gets one shared instance, resolvable as IMetricCounter
            // or as its own type.
            builder.RegisterTypesOf<IMetricCounter>(TypeDiscoveryContainer.ServiceImplementations)
                .As<IMetricCounter>().SingleInstance().AsSelf();
            // Processing servers and background jobs keep Autofac's default lifetime, so each
            // resolution yields a new instance.
            builder
                .RegisterTypesOf<IProcessingServer>(TypeDiscoveryContainer.ServiceImplementations)
                .As<IProcessingServer>();

            builder
                .RegisterTypesOf<IBackgroundJob>(TypeDiscoveryContainer.ServiceImplementations)
                .As<IBackgroundJob>();
            // Runs after every explicit and scanned registration above.
            builder.RegisterFallbackDefaultImplementations(TypeDiscoveryContainer.DefaultServiceImplementations);
        }
    }
}
