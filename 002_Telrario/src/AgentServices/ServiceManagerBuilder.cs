/*
 * Builds the Autofac container with the agent's conventions and registry, then resolves the host.
 * The host takes over logging and returns the ServiceManager. Startup logs are buffered until
 * logging is configured.
 */
using System;
using Autofac;
using Telrario.AgentServices.Logs;
using Telrario.AgentServices.Registries;
using Telrario.Common.Autofac;
using Telrario.Common.Logs;
using static Telrario.Common.Logs.Logging;

namespace Telrario.AgentServices
{
    public static class ServiceManagerBuilder
    {
        public static ServiceManager Build()
        {
            // Ensure that any initial logs from NLog get buffered until logging is configured.
            NLogManager.ConfigureMemoryBufferingAndReload();

            var builder = new ContainerBuilder().WithTelrarioConventions().AddRegistry<AgentServicesRegistry>();

            var container = builder.Build();

            // Any resolve or initialize failure is written to the event log through a directly
            // constructed EventLogger and then rethrown. That EventLogger does not come from the
            // container, whose setup may be what failed.
            try
            {
                var agentManagerHost = container.Resolve<ServiceManagerHost>();
                agentManagerHost.Initialize();
                return agentManagerHost.GetInstance();
            }
            catch (Exception ex)
            {
                var eventLogger = new EventLogger();
                eventLogger.LogEvent(TelrarioLogLevel.Error, $"Error during config initialization. Error:'{ex}'.");
                GlobalLogger.Error(ex, "Error during config initialization");
                throw;
            }
        }
    }
}
