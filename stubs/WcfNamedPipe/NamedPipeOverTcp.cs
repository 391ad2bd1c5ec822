// Stand-in for WCF's named-pipe transport, which Mono does not implement (a ChannelFactory over
// NetNamedPipeBinding throws "Channel type IDuplexSessionChannel is not supported", and Mono's other
// WCF transports stall under the tray's polling). It is built into the tray and the service only
// when they are not built on Windows. The types below share their names with the WCF types the
// tray's PipeCommClient and the service's RemoteTrayHostProcessingServer use and sit in those
// classes' own namespaces, so the unchanged code picks them up. Each call then travels by itself
// over a loopback TCP connection, one request and its reply per connection, on the port given by
// the setting TELRARIO_REMOTE_TRAY_PORT (environment variable, or the appSettings key of that name
// in the program's .exe.config). Arguments and results go through DataContractSerializer, as in WCF.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;

namespace Telrario.WcfNamedPipe
{
    /// <summary>
    /// The wire format: the client sends the operation's name and each argument; the host answers
    /// true and the result, or false and the fault's message.
    /// </summary>
    public static class PipeTransport
    {
        public const string PortSetting = "TELRARIO_REMOTE_TRAY_PORT";
        private const int DefaultPort = 18467;
        // WCF's default send timeout: a call that gets no answer in time fails instead of waiting forever.
        private const int CallTimeout = 60000;

        public static IPEndPoint EndPoint
        {
            get
            {
                string value = Environment.GetEnvironmentVariable(PortSetting) ?? ConfigurationManager.AppSettings[PortSetting];
                return new IPEndPoint(IPAddress.Loopback, int.TryParse(value, out int port) ? port : DefaultPort);
            }
        }

        public static object Call(Uri address, MethodInfo operation, object[] arguments)
        {
            using (var connection = new TcpClient { NoDelay = true, ReceiveTimeout = CallTimeout, SendTimeout = CallTimeout })
            {
                try
                {
                    connection.Connect(EndPoint);
                }
                catch (SocketException exception)
                {
                    throw new EndpointNotFoundException($"There was no endpoint listening at {address}.", exception);
                }

                try
                {
                    var writer = new BinaryWriter(connection.GetStream());
                    var reader = new BinaryReader(connection.GetStream());
                    writer.Write(operation.Name);
                    ParameterInfo[] parameters = operation.GetParameters();
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        Write(writer, parameters[i].ParameterType, arguments[i]);
                    }

                    if (!reader.ReadBoolean())
                    {
                        throw new FaultException(reader.ReadString());
                    }
                    return Read(reader, operation.ReturnType);
                }
                catch (IOException exception)
                {
                    throw new CommunicationException($"The connection to {address} was lost: {exception.Message}", exception);
                }
            }
        }

        public static void Serve(TcpClient connection, Type contract, object instance)
        {
            using (connection)
            {
                try
                {
                    connection.NoDelay = true;
                    var reader = new BinaryReader(connection.GetStream());
                    var writer = new BinaryWriter(connection.GetStream());
                    MethodInfo operation = contract.GetMethod(reader.ReadString());
                    object[] arguments = operation.GetParameters().Select(parameter => Read(reader, parameter.ParameterType)).ToArray();
                    object result;
                    try
                    {
                        // One call at a time, as WCF runs a singleton service by default.
                        lock (instance)
                        {
                            result = operation.Invoke(instance, arguments);
                        }
                    }
                    catch (TargetInvocationException exception)
                    {
                        writer.Write(false);
                        writer.Write(exception.InnerException.Message);
                        return;
                    }
                    writer.Write(true);
                    Write(writer, operation.ReturnType, result);
                }
                catch (Exception)
                {
                    // The client went away or sent what is no call of the contract: only its
                    // connection is dropped, and the client sees its own error.
                }
            }
        }

        private static void Write(BinaryWriter writer, Type type, object value)
        {
            using (var buffer = new MemoryStream())
            {
                new DataContractSerializer(type).WriteObject(buffer, value);
                writer.Write((int)buffer.Length);
                writer.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
            }
        }

        private static object Read(BinaryReader reader, Type type)
        {
            int length = reader.ReadInt32();
            byte[] data = reader.ReadBytes(length);
            if (data.Length < length)
            {
                throw new EndOfStreamException("The connection closed in the middle of a message.");
            }
            return new DataContractSerializer(type).ReadObject(new MemoryStream(data));
        }
    }

    /// <summary>
    /// A channel: the contract's operations are carried by PipeTransport; the members of
    /// IClientChannel that the tray calls (State, Close, Abort, Dispose) have nothing to do, since
    /// every call opens and closes its own connection.
    /// </summary>
    internal class PipeChannel<TChannel> : RealProxy, IRemotingTypeInfo
    {
        private readonly Uri _address;

        public PipeChannel(Uri address) : base(typeof(TChannel)) => _address = address;

        public string TypeName { get; set; } = typeof(TChannel).FullName;

        public bool CanCastTo(Type type, object o) => type.IsAssignableFrom(typeof(TChannel)) || type.IsAssignableFrom(typeof(IClientChannel));

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            var method = (MethodInfo)call.MethodBase;
            if (method.DeclaringType != typeof(TChannel))
            {
                object state = method.ReturnType == typeof(CommunicationState) ? (object)CommunicationState.Opened : null;
                return new ReturnMessage(state, null, 0, call.LogicalCallContext, call);
            }

            try
            {
                return new ReturnMessage(PipeTransport.Call(_address, method, call.Args), null, 0, call.LogicalCallContext, call);
            }
            catch (Exception exception)
            {
                return new ReturnMessage(exception, call);
            }
        }
    }
}

namespace QuanoBex.Model.ServiceCommClient
{
    using Telrario.WcfNamedPipe;

    /// <summary>The tray's named-pipe binding; its security mode has nothing to set on loopback.</summary>
    public class NetNamedPipeBinding
    {
        public NetNamedPipeSecurity Security { get; } = new NetNamedPipeSecurity();
    }

    public class NetNamedPipeSecurity
    {
        public System.ServiceModel.NetNamedPipeSecurityMode Mode { get; set; }
    }

    /// <summary>
    /// The tray's channel factory. A call on a channel with no service listening fails as the named
    /// pipe does, with EndpointNotFoundException.
    /// </summary>
    public class ChannelFactory<TChannel>
    {
        public ChannelFactory(NetNamedPipeBinding binding)
        {
        }

        public TChannel CreateChannel(EndpointAddress address) => (TChannel)new PipeChannel<TChannel>(address.Uri).GetTransparentProxy();

        public void Close()
        {
        }
    }

    public class EndpointAddress
    {
        public EndpointAddress(string uri) => Uri = new Uri(uri);

        public Uri Uri { get; }
    }
}

namespace Telrario.AgentServices.Remote
{
    using Telrario.RemoteServices;
    using Telrario.WcfNamedPipe;

    /// <summary>
    /// The service's host: it listens on the loopback TCP port instead of the pipe and answers
    /// each call through the contract IRemoteTrayService that the .exe.config gives the pipe
    /// endpoint.
    /// </summary>
    public class ServiceHost
    {
        private readonly object _instance;
        private readonly TcpListener _listener = new TcpListener(PipeTransport.EndPoint);

        public ServiceHost(object singletonInstance, Uri baseAddress)
        {
            _instance = singletonInstance;
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        public CommunicationState State { get; private set; } = CommunicationState.Created;

        public void Open()
        {
            _listener.Start();
            State = CommunicationState.Opened;
            new Thread(Accept) { IsBackground = true, Name = "RemoteTrayHost" }.Start();
        }

        public void Close()
        {
            State = CommunicationState.Closed;
            _listener.Stop();
        }

        private void Accept()
        {
            while (State == CommunicationState.Opened)
            {
                try
                {
                    TcpClient connection = _listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => PipeTransport.Serve(connection, typeof(IRemoteTrayService), _instance));
                }
                catch (Exception exception) when (exception is SocketException || exception is ObjectDisposedException)
                {
                    // Close stopped the listener.
                }
            }
        }
    }
}
