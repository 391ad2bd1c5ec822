/*
 * Autofac module that registers the services common to all environments: fixed singletons for
 * runtime, directory, logging-bridge, agent-disable and processing-server management, plus
 * convention-scanned processing servers, background jobs and default implementations. Each
 * discovered background job is also exposed as a processing server by wrapping it in
 * BackgroundJobProcessingServer, so consumers of IProcessingServer receive both kinds.
 */
using Autofac;
using Autofac.Builder;
using Telrario.Common.Autofac.Conventions;
using Telrario.Common.Logs;
using Telrario.Common.Logs.Internal.Util;
using Telrario.Common.Processing;
using Telrario.Common.Utilities;

namespace Telrario.Common.Registries
{
    /// <summary>
    /// Common for all environments.
    /// </summary>
    public class CommonRegistry : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<RuntimeUtil>().As<IRuntimeUtil>()
            .SingleInstance();
            builder.RegisterType<TelrarioDirectoryProvider>().As<ITelrarioDirectoryProvider>()
                .SingleInstance();
            builder.RegisterType<LoggingConfigurationBridge>().As<ILoggingConfigurationBridge>()
                .SingleInstance();
            builder.RegisterType<DisableAgentPublisher>().As<IDisableAgentPublisher>()
                .SingleInstance();
            builder.RegisterType<ProcessingServerManager>().As<IProcessingServerManager>()
                .SingleInstance();

            // For every IBackgroundJob registration, the adapter produces one
            // BackgroundJobProcessingServer around that job and adds it to the IProcessingServer
            // services.
            builder
                .RegisterAdapter<IBackgroundJob, IProcessingServer>(backgroundJob
                    => new BackgroundJobProcessingServer(backgroundJob));


            // BackgroundJobProcessingServer is filtered out of the scan, so in this module it
            // enters the container only through the adapter above, once per job.
            builder.RegisterTypesOf<IProcessingServer>(TypeDiscoveryContainer.ServiceImplementations,
                    service => service != typeof(BackgroundJobProcessingServer))
                .As<IProcessingServer>();

            builder.RegisterTypesOf<IBackgroundJob>(TypeDiscoveryContainer.ServiceImplementations)
                .As<IBackgroundJob>();

            builder.RegisterFallbackDefaultImplementations(TypeDiscoveryContainer.DefaultServiceImplementations);

            builder.RegisterType<LoggingScopeManager>().As<ILoggingScopeManager>()
                .SingleInstance();

            builder.RegisterType<LogFileNameFormatter>().As<ILogFileNameFormatter>()
                .SingleInstance();

            builder.RegisterType<LogFileUniqueId>().As<ILogFileUniqueId>()
                .SingleInstance();


        }
    }
}
