using Autofac;
using Telrario.TeamServer.Http;
using Telrario.TeamServer.Logs;
using Telrario.TeamServer.ResponseProcessor;
using Telrario.TeamServer.Utilities;

namespace Telrario.TeamServer.Registries
{
    /// <summary>
    /// The team server client: TeamServerCommunication -> ReportingClient -> HttpClientWrap.
    /// ITeamServerConnectionStatus is registered by the host; IPeriodicTimerEventScheduler comes from
    /// the CommonRegistry's defaults.
    /// </summary>
    public class TeamServerRegistry : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TeamServerCommunication>().As<ITeamServerCommunication>().SingleInstance();
            builder.RegisterType<ReportingClient>().As<IReportingClient>().SingleInstance();
            // One notifier shared by every pausable client.
            builder.RegisterType<PausableTeamServerClientNotifier>().As<IPausableTeamServerClientNotifier>().SingleInstance();
            // Owned and disposed by the ReportingClient that gets it.
            builder.RegisterType<HttpClientWrap>().As<IHttpClientWrap>().ExternallyOwned();
            builder.RegisterType<TlsConfigHelper>().As<ITlsConfigHelper>().SingleInstance();
            builder.RegisterType<ClientLogger>().As<IClientLogger>().SingleInstance();
            builder.RegisterType<AppCreateResponseProcessor>().As<IAppCreateResponseProcessor>().SingleInstance();
        }
    }
}
