using Autofac;
using Telrario.Common.Utilities;
using Telrario.TeamServer.Http;
using Telrario.TeamServer.Logs;
using Telrario.TeamServer.ResponseProcessor;
using Telrario.TeamServer.Utilities;

namespace Telrario.TeamServer.Registries
{
    /// <summary>
    /// The team server client: TeamServerCommunication -> ReportingClient -> HttpClientWrap.
    /// ITeamServerConnectionStatus is registered by the host.
    /// </summary>
    public class TeamServerRegistry : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TeamServerCommunication>().As<ITeamServerCommunication>().SingleInstance();
            builder.RegisterType<ReportingClient>().As<IReportingClient>().SingleInstance();
            // One notifier shared by every pausable client.
            builder.RegisterType<PausableTeamServerClientNotifier>().As<IPausableTeamServerClientNotifier>().SingleInstance();
            // Owned and disposed by the ReportingClient that gets them.
            builder.RegisterType<HttpClientWrap>().As<IHttpClientWrap>().ExternallyOwned();
            builder.RegisterType<PeriodicTimerEventScheduler>().As<IPeriodicTimerEventScheduler>().ExternallyOwned();
            builder.RegisterType<TlsConfigHelper>().As<ITlsConfigHelper>().SingleInstance();
            builder.RegisterType<ClientLogger>().As<IClientLogger>().SingleInstance();
            builder.RegisterType<AppCreateResponseProcessor>().As<IAppCreateResponseProcessor>().SingleInstance();
        }
    }
}
