/*
 * Runs the tray's PipeCommClient against the RemoteTrayHostProcessingServer resolved from an
 * Autofac container built with the agent-services registry. The constructor picks a free loopback
 * port and publishes it through an environment variable, and Dispose restores the earlier value.
 * Each test seeds the IRemoteTrayController, starts the host with StartHost, waits through Retry
 * until a first call succeeds, and then checks results and shutdown behaviour. Within bounds
 * individual calls to ten seconds so that a stall fails the test rather than hanging it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using QuanoBex.Model.ServiceCommClient;
using Telrario.AgentServices.Model;
using Telrario.AgentServices.Registries;
using Telrario.AgentServices.Remote;
using Telrario.Common.Autofac;
using Telrario.Common.Processing;
using Telrario.Common.SensorsMessages;
using Telrario.RemoteServices;
using Telrario.RemoteServices.DataContracts;
using Telrario.RemoteServices.DataContracts.Messages;
using Xunit;

namespace Telrario.Tests
{
    /// <summary>
    /// The tray's PipeCommClient against the service's RemoteTrayHostProcessingServer, both as built
    /// (off Windows through the named-pipe stand-in, on a free loopback port).
    /// </summary>
    public class WcfTests : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can restore it; if it was null, setting null removes the variable again.
        /// </summary>
        private readonly string _savedPort = Environment.GetEnvironmentVariable("TELRARIO_REMOTE_TRAY_PORT");

        public WcfTests()
        {
            // Port 0 lets the operating system choose a free port, which is read back before the
            // listener releases it for the host.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("TELRARIO_REMOTE_TRAY_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            listener.Stop();
        }

        [Fact]
        public void TrayClientReceivesWhatTheServiceControllerHolds()
        {
            using (var container = new ContainerBuilder().WithTelrarioConventions().AddRegistry<AgentServicesRegistry>().Build())
            using (var cancellation = new CancellationTokenSource())
            using (var client = new PipeCommClient())
            {
                var controller = container.Resolve<IRemoteTrayController>();
                controller.AddApplication(new ApplicationDefinition(@"C:\inetpub\shop\") { AppName = "shop", Status = ApplicationStatus.Found });
                var pool = new AppPoolInfo("ShopPool", true, true, "ApplicationPoolIdentity", "v4.0", null);
                pool.ApplicationNames.Add("shop");
                controller.SetAppPoolInfo(new[] { pool });
                controller.SendCoreMessage("service started");
                controller.SetTeamServerConnected();

                // The controller is seeded before the host starts.
                var hosting = StartHost(container, cancellation.Token);

                // Retry absorbs ServiceCommException while the host is still opening its endpoint.
                var apps = Retry(() => client.GetApplications(ServerType.IIS_Full));
                Assert.Equal(new[] { ("shop", @"C:\inetpub\shop\") }, apps.Select(a => (a.ApplicationName, a.PhysicalPath)));
                var trayPool = Assert.Single(client.GetApplicationPools());
                // The expected values are the client's display form of the pool, not the raw
                // values passed to AppPoolInfo.
                Assert.Equal(("ShopPool", "4.0 (x64)", "AppPoolIdentity", "IPM"), (trayPool.Name, trayPool.ClrVersion, trayPool.Identity, trayPool.PipelineMode));
                // DateTime.MinValue asks for every queued message; they arrive in the order of the
                // controller calls, so the core message comes before the team-server update.
                var messages = client.GetQueuedMessages(DateTime.MinValue);
                Assert.Equal("service started", Assert.IsType<CoreMessage>(messages[0]).Message);
                Assert.Equal(TeamServerStatus.Connected, Assert.IsType<TeamServerUpdateMessage>(messages[1]).TeamServerStatus);
                Assert.Equal(TeamServerStatus.Connected, client.GetTeamServerStatus());

                cancellation.Cancel();
                try
                {
                    // The hosting task may end cancelled or faulted, and its AggregateException is
                    // swallowed because only the shutdown matters here.
                    hosting.Wait(TimeSpan.FromSeconds(10));
                }
                catch (AggregateException)
                {
                }

                // Once the host is gone, calls fail with ServiceCommException rather than a raw
                // WCF exception.
                Assert.Throws<ServiceCommException>(() => client.GetTeamServerStatus());
            }
        }

        [Fact]
        public void EveryCallReturnsPromptlyInARowAndFromTwoThreadsAtOnce()
        {
            using (var container = new ContainerBuilder().WithTelrarioConventions().AddRegistry<AgentServicesRegistry>().Build())
            using (var cancellation = new CancellationTokenSource())
            using (var client = new PipeCommClient())
            {
                var controller = container.Resolve<IRemoteTrayController>();
                controller.AddApplication(new ApplicationDefinition(@"C:\inetpub\shop\") { AppName = "shop", Status = ApplicationStatus.Found });
                controller.SendCoreMessage("service started");
                StartHost(container, cancellation.Token);
                Retry(() => client.GetTeamServerStatus());

                // Repeating the same call 2000 times checks that one client does not stall over
                // sustained use, and Within fails the test on the first stall.
                for (int i = 0; i < 2000; i++)
                {
                    Assert.Equal("shop", Assert.Single(Within(() => client.GetApplications(ServerType.IIS_Full))).ApplicationName);
                }

                // The tray's poll thread and its UI thread share one client.
                var poll = Task.Run(() => Enumerable.Range(0, 300).Select(_ => Within(() => client.GetQueuedMessages(DateTime.MinValue))).ToList());
                var ui = Task.Run(() => Enumerable.Range(0, 300).Select(_ => Within(() => client.GetTeamServerStatus())).ToList());
                // Unknown because SetTeamServerConnected is never called in this test; each of the
                // 300 message queries sees the same single message, so a query does not remove it.
                Assert.All(ui.Result, status => Assert.Equal(TeamServerStatus.Unknown, status));
                Assert.All(poll.Result, messages => Assert.Equal("service started", Assert.IsType<CoreMessage>(Assert.Single(messages)).Message));
                cancellation.Cancel();
            }
        }

        [Fact]
        public void HostStoppingWhileTheClientCallsFailsCallsOnlyWithServiceCommException()
        {
            using (var container = new ContainerBuilder().WithTelrarioConventions().AddRegistry<AgentServicesRegistry>().Build())
            using (var cancellation = new CancellationTokenSource())
            using (var client = new PipeCommClient())
            {
                StartHost(container, cancellation.Token);
                Retry(() => client.GetTeamServerStatus());
                // A concurrent bag because the background task adds to it while the test thread
                // reads it.
                var failures = new System.Collections.Concurrent.ConcurrentBag<Exception>();
                var calling = Task.Run(() =>
                {
                    while (failures.IsEmpty)
                    {
                        try
                        {
                            Within(() => client.GetApplicationPools());
                        }
                        catch (Exception exception)
                        {
                            failures.Add(exception);
                        }
                    }
                });

                // Lets several successful calls go through before the host is cancelled.
                Thread.Sleep(500);
                cancellation.Cancel();
                Assert.True(calling.Wait(TimeSpan.FromSeconds(30)));
                // The loop stops at its first failure, so exactly one exception is collected, and
                // it must already be wrapped as ServiceCommException.
                Assert.IsType<ServiceCommException>(Assert.Single(failures));
                Assert.IsType<EndpointNotFoundException>(Assert.Throws<ServiceCommException>(() => client.GetApplicationPools()).InnerException);
            }
        }

        internal static Task StartHost(IContainer container, CancellationToken cancellation)
        {
            // Single throws if the registry supplies none or more than one
            // RemoteTrayHostProcessingServer.
            var server = container.Resolve<System.Collections.Generic.IEnumerable<IProcessingServer>>().OfType<RemoteTrayHostProcessingServer>().Single();
            // The returned task runs until the token is cancelled.
            return server.Process(cancellation, new ProcessingServerContext(server.Name));
        }

        private static T Within<T>(Func<T> call)
        {
            // Runs the call on a pool thread so it can be raced against a ten-second delay;
            // GetResult then rethrows the call's own exception instead of an AggregateException,
            // which is what the failure test checks.
            var task = Task.Run(call);
            Assert.True(Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(10))).Result == task, "A call through PipeCommClient stalled.");
            return task.GetAwaiter().GetResult();
        }

        private static T Retry<T>(Func<T> call)
        {
            // Attempts 0 to 39 sleep 250 ms and retry, and the exception from attempt 40
            // propagates, giving roughly ten seconds in all.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return call();
                }
                catch (ServiceCommException) when (attempt < 40)
                {
                    Thread.Sleep(250);
                }
            }
        }

        public void Dispose() => Environment.SetEnvironmentVariable("TELRARIO_REMOTE_TRAY_PORT", _savedPort);

        [Fact]
        public void MessagesReturnedToAFirstQueryDoNotChangeWhenTheServiceAddsOne()
        {
            using (var container = new ContainerBuilder().WithTelrarioConventions().AddRegistry<AgentServicesRegistry>().Build())
            {
                var controller = container.Resolve<IRemoteTrayController>();
                controller.SendCoreMessage("service started");

                // The messages are read before SetTeamServerConnected queues another one, and no
                // host is needed because the controller is queried directly.
                var messages = controller.GetQueuedMessages(DateTime.MinValue);
                controller.SetTeamServerConnected();

                // Still one message, so the returned collection does not change when the service
                // adds one later.
                Assert.IsType<CoreMessage>(Assert.Single(messages));
            }
        }
    }
}
