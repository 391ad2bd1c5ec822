using System;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Logs;
using Telrario.Common.Processing;
using Telrario.RemoteServices;
using NLog;

namespace Telrario.AgentServices.Remote
{
    /// <summary>
    /// Hosts the tray service endpoint for as long as processing runs and closes it when
    /// cancellation is requested.
    /// </summary>
    public class RemoteTrayHostProcessingServer:IProcessingServer
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(RemoteTrayHostProcessingServer));
        private readonly IRemoteTrayService _service;
        public string Name { get; } = "RemoteTrayHostProcessingServer";

        public RemoteTrayHostProcessingServer(IRemoteTrayService service)
        {
            _service = service;
        }

        public async Task Process(CancellationToken cancellationToken, ProcessingServerContext processingServerContext)
        {
            var host = new ServiceHost(_service, new Uri(RemoteConstants.RemoteServerChannel));
            host.Open();
            Logger.Info(() => $"Remote Tray communication is now active on '{RemoteConstants.RemoteServerChannel}'.");

            // Polls every 250 ms because ServiceHost gives no awaitable close; the loop also ends
            // by itself if the host faults or closes elsewhere. The loop checks the token itself,
            // so it runs, and closes the host, even when cancellation comes before it starts.
            await Task.Run(() =>
            {
                while (true)
                {
                    Thread.Sleep(250);
                    if (host.State != CommunicationState.Opened)
                    {
                        // Close is called only on an Opened host, since closing a faulted host
                        // would throw.
                        Logger.Info(()=>$"Shutdown was requested, not closing Remote Tray communication as the host is currently '{host.State}'.");
                        break;
                    }
                    else if (!cancellationToken.IsCancellationRequested)
                    {
                        continue;
                    }
                    host.Close();
                    break;
                }
            });
        }
    }
}
