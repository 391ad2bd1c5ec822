// Stand-in for WCF's named-pipe transport, which Mono does not implement (a ChannelFactory over
// NetNamedPipeBinding throws "Channel type IDuplexSessionChannel is not supported"). It is built
// into the tray and the service only when they are not built on Windows. The types below share
// their names with the WCF types the tray's PipeCommClient and the service's
// RemoteTrayHostProcessingServer use and sit in those classes' own namespaces, so the unchanged
// code picks them up: the same messages then travel over NetTcpBinding on the loopback address,
// on the port given by the setting TELRARIO_REMOTE_TRAY_PORT (environment variable, or the
// appSettings key of that name in the program's .exe.config).
using System;
using System.Configuration;
using System.ServiceModel;

namespace Telrario.WcfNamedPipe
{
    public static class PipeAddressMapper
    {
        public const string PortSetting = "TELRARIO_REMOTE_TRAY_PORT";
        private const int DefaultPort = 18467;

        public static int Port
        {
            get
            {
                string value = Environment.GetEnvironmentVariable(PortSetting) ?? ConfigurationManager.AppSettings[PortSetting];
                return int.TryParse(value, out int port) ? port : DefaultPort;
            }
        }

        /// <summary>
        /// net.pipe://localhost/path becomes net.tcp://127.0.0.1:port/path; other addresses stay.
        /// </summary>
        public static Uri ToTcp(Uri address)
        {
            if (address.Scheme != "net.pipe")
            {
                return address;
            }

            return new UriBuilder("net.tcp", "127.0.0.1", Port, address.AbsolutePath).Uri;
        }
    }
}

namespace QuanoBex.Model.ServiceCommClient
{
    using Telrario.WcfNamedPipe;

    /// <summary>The tray's named-pipe binding, carried over TCP on loopback.</summary>
    public class NetNamedPipeBinding : NetTcpBinding
    {
        public NetNamedPipeBinding()
        {
            Security = new NetNamedPipeSecurity(base.Security);
        }

        public new NetNamedPipeSecurity Security { get; }
    }

    public class NetNamedPipeSecurity
    {
        private readonly NetTcpSecurity _security;

        public NetNamedPipeSecurity(NetTcpSecurity security) => _security = security;

        public System.ServiceModel.NetNamedPipeSecurityMode Mode
        {
            get => _security.Mode == SecurityMode.None ? System.ServiceModel.NetNamedPipeSecurityMode.None : System.ServiceModel.NetNamedPipeSecurityMode.Transport;
            set => _security.Mode = value == System.ServiceModel.NetNamedPipeSecurityMode.None ? SecurityMode.None : SecurityMode.Transport;
        }
    }

    /// <summary>
    /// The tray's channel factory. Mono's TCP channel connects while the channel is created; with no
    /// service listening that fails as the named pipe does, with EndpointNotFoundException.
    /// </summary>
    public class ChannelFactory<TChannel> : System.ServiceModel.ChannelFactory<TChannel>
    {
        public ChannelFactory(System.ServiceModel.Channels.Binding binding) : base(binding)
        {
        }

        public new TChannel CreateChannel(System.ServiceModel.EndpointAddress address)
        {
            try
            {
                return base.CreateChannel(address);
            }
            catch (System.Net.Sockets.SocketException exception)
            {
                throw new EndpointNotFoundException($"There was no endpoint listening at {address.Uri}.", exception);
            }
        }
    }

    /// <summary>The tray's pipe address, pointed at the loopback TCP port.</summary>
    public class EndpointAddress : System.ServiceModel.EndpointAddress
    {
        public EndpointAddress(string uri) : base(PipeAddressMapper.ToTcp(new Uri(uri)))
        {
        }
    }
}

namespace Telrario.AgentServices.Remote
{
    using Telrario.RemoteServices;
    using Telrario.WcfNamedPipe;

    /// <summary>
    /// The service's host: it listens on the loopback TCP port instead of the pipe, with the
    /// contract and the security (none) that the .exe.config gives the pipe endpoint.
    /// </summary>
    public class ServiceHost : System.ServiceModel.ServiceHost
    {
        public ServiceHost(object singletonInstance, Uri baseAddress)
            : base(singletonInstance)
        {
            AddServiceEndpoint(typeof(IRemoteTrayService), new NetTcpBinding(SecurityMode.None), PipeAddressMapper.ToTcp(baseAddress));
        }

        /// <summary>
        /// The .exe.config's named-pipe endpoint is the one this host replaces (Mono cannot even
        /// read a netNamedPipeBinding configuration), so the configuration file is not applied.
        /// </summary>
        protected override void ApplyConfiguration()
        {
        }
    }
}
