using Autofac;
using Telrario.Common.Autofac.Conventions;
using Telrario.Common.Telemetry.Clients;
using Telrario.Common.Telemetry.Data.Counters;
using Telrario.Common.Telemetry.Data.Counters.Implementations;
using Telrario.Common.Telemetry.Data.Getters;
using Telrario.Common.Telemetry.Services.Exceptions;
using Telrario.Common.Telemetry.Services.Metrics;
using Telrario.Common.Telemetry.StatusReports;
using Telrario.Common.Telemetry.StatusReports.TagGenerators;

namespace Telrario.Common.Registries
{
    public class TelemetryRegistry : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<StatusReportDynamicTags>().As<IStatusReportDynamicTags>()
                .SingleInstance();
            builder.RegisterType<AgentStartupMetricTracker>().As<IAgentStartupMetricTracker>()
                .SingleInstance();
            builder.RegisterType<MetricCounterCollection>().As<IMetricCounterCollection>()
                .SingleInstance();

            builder.RegisterType<UniqueIdGetterFactory>().As<IUniqueIdGetterFactory>()
                .SingleInstance();
            builder.RegisterType<MetricsCollector>().As<IMetricsCollector>()
                .SingleInstance();

            builder.RegisterType<ExceptionsCollector>().As<IExceptionsCollector>()
                .SingleInstance();

            // Needed to use ITelemetryClient singleton for all services.
            builder.Register(context => context.Resolve<ITelemetryClientFactory>().Create())
                .As<ITelemetryClient>().SingleInstance();

            // Tag generators carry no lifetime setting, so each resolve gets new instances.
            builder.RegisterTypesOf<IStatusReportTagGenerator>(TypeDiscoveryContainer.ServiceImplementations)
                .As<IStatusReportTagGenerator>();
            // Counters are singletons that can be resolved by their own type or through
            // IMetricCounter; both give the same instance.
            builder.RegisterTypesOf<IMetricCounter>(TypeDiscoveryContainer.ServiceImplementations)
                .AsSelf().As<IMetricCounter>().SingleInstance();
        }
    }
}
