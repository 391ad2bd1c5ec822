/*
 * Registers the telemetry services as container-wide singletons: startup metric tracking, the
 * metric counter collection, unique id getters and the metrics collector, plus every discovered
 * IMetricCounter type.
 */
using Autofac;
using Telrario.Common.Autofac.Conventions;
using Telrario.Common.Telemetry.Clients;
using Telrario.Common.Telemetry.Data.Counters;
using Telrario.Common.Telemetry.Data.Counters.Implementations;
using Telrario.Common.Telemetry.Data.Getters;
using Telrario.Common.Telemetry.Services.Metrics;

namespace Telrario.Common.Registries
{
    public class TelemetryRegistry : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AgentStartupMetricTracker>().As<IAgentStartupMetricTracker>()
                .SingleInstance();
            builder.RegisterType<MetricCounterCollection>().As<IMetricCounterCollection>()
                .SingleInstance();

            builder.RegisterType<UniqueIdGetterFactory>().As<IUniqueIdGetterFactory>()
                .SingleInstance();
            builder.RegisterType<MetricsCollector>().As<IMetricsCollector>()
                .SingleInstance();

            // Needed to use ITelemetryClient singleton for all services.
            builder.Register(context => context.Resolve<ITelemetryClientFactory>().Create())
                .As<ITelemetryClient>().SingleInstance();

            // Each scanned counter type gets one shared instance that resolves both by its
            // concrete type and among the IMetricCounter services, so code that asks for a
            // specific counter updates the same object found through the interface.
            builder.RegisterTypesOf<IMetricCounter>(TypeDiscoveryContainer.ServiceImplementations)
                .AsSelf().As<IMetricCounter>().SingleInstance();
        }
    }
}
