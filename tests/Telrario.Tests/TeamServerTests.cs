/*
 * Exercises the service's team server client end to end. Each test resolves
 * ITeamServerCommunication from a container built with AgentServicesRegistry and sends
 * ServerRequest and ServerUpdateRequest through it to a local HTTP server. It then checks what
 * that server recorded and what the tray controller queued. The constructor starts the server on a
 * free loopback port and sets the TELRARIO__API__* and TELRARIO__SERVER__* variables before
 * building the container. Dispose disposes the container and server and puts each changed variable
 * back to its earlier value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json.Linq;
using TeamServerStandIn;
using Telrario.AgentServices.Model;
using Telrario.AgentServices.Registries;
using Telrario.AgentServices.Remote;
using Telrario.Common.Autofac;
using Telrario.Common.Configurations;
using Telrario.Common.TeamServerMessages;
using Telrario.Common.Utilities;
using Telrario.RemoteServices.DataContracts;
using Telrario.RemoteServices.DataContracts.Messages;
using Telrario.TeamServer;
using Telrario.TeamServer.Requests;
using Xunit;

namespace Telrario.Tests
{
    /// <summary>
    /// The service's team server client, built by its container, against the team server stand-in
    /// on a free loopback port that api.url names.
    /// </summary>
    public class TeamServerTests : IDisposable
    {
        /// <summary>
        /// Holds each variable's value from before the test changed it, null when it was unset, so
        /// Dispose can restore it.
        /// </summary>
        private readonly Dictionary<string, string> _savedEnvironment = new Dictionary<string, string>();
        private readonly StandInServer _teamServer;
        private readonly IContainer _container;
        /// <summary>
        /// One definition is reused for every request in a test; the first test fills its
        /// SupplementalData, which the update body then carries.
        /// </summary>
        private readonly ServerDefinition _server = new ServerDefinition("iis10", @"C:\Windows\System32\inetsrv\w3wp.exe", "web01");

        public TeamServerTests()
        {
            // Binding port 0 lets the system pick a free port, and the listener is stopped at once
            // so the server can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _teamServer = new StandInServer(port);
            _teamServer.Start();

            // The URL names only scheme, host and port; the /Telrario/... paths asserted below are
            // appended by the client.
            SetEnvironment("TELRARIO__API__URL", $"http://127.0.0.1:{port}");
            SetEnvironment("TELRARIO__API__API_KEY", "agent-key");
            SetEnvironment("TELRARIO__API__USER_NAME", "agent");
            SetEnvironment("TELRARIO__API__SERVICE_KEY", "secret");
            SetEnvironment("TELRARIO__SERVER__ENVIRONMENT", "QA");
            SetEnvironment("TELRARIO__SERVER__TAGS", "web,east");
            // The container is built only after every variable above is in place, and the first
            // test's startup body shows the QA environment and tags taken from them.
            _container = new ContainerBuilder().WithTelrarioConventions().AddRegistry<AgentServicesRegistry>().Build();
        }

        [Fact]
        public async Task ServerStartupAndServerUpdateArePutToApiUrlAsJsonWithTheCredentials()
        {
            _server.SupplementalData.ContainerName = "iis";
            _server.SupplementalData.OSName = "Windows Server 2019";
            _server.SupplementalData.CustomProperties["os.version"] = "10.0.17763.0";

            // The startup request takes the resolved IConfiguration, whose version, environment
            // and tags make up the first body asserted below.
            var started = await Send(new ServerRequest(_server, _container.Resolve<IConfiguration>()));
            var updated = await Send(new ServerUpdateRequest(_server, _server.SupplementalData));

            Assert.Equal(ResponseStatus.Success, started.Status);
            // A successful startup answer is turned into a ServerFeatureConfig carried on the
            // response.
            Assert.IsType<ServerFeatureConfig>(started.TsObject);
            Assert.Equal(ResponseStatus.Success, updated.Status);
            var requests = _teamServer.Requests;
            // Both requests are PUTs, recorded in the order sent: the startup to the ng servers
            // path, the update to the s/server path.
            Assert.Equal(new[] { "PUT /Telrario/api/ng/servers/", "PUT /Telrario/s/server/" }, requests.Select(r => r.Method + " " + r.Path));
            Assert.All(requests, request =>
            {
                Assert.Equal("application/json", request.Headers["Content-Type"]);
                Assert.Equal("agent-key", request.Headers["API-Key"]);
                // The Authorization header is the Base64 of user name and service key joined by a
                // colon, with no scheme word in front.
                Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("agent:secret")), request.Headers["Authorization"]);
            });
            // DeepEquals compares whole objects, so any extra or missing property in the body
            // fails the test and prints the body.
            AssertJson(new JObject { ["version"] = VersionUtil.CurrentVersion.ToString(), ["environment"] = "QA", ["tags"] = "web,east" }, requests[0].Body);
            AssertJson(JObject.Parse("{'containerName':'iis','osName':'Windows Server 2019','customProperties':{'os.version':'10.0.17763.0'}}"), requests[1].Body);
            // The successful startup queues exactly one team server message for the tray:
            // Connected with status code 0.
            Assert.Equal(new[] { "Connected 0" }, TeamServerMessages());
        }

        [Fact]
        public async Task AnAuthenticationErrorDisconnectsTheTrayAndPausesSending()
        {
            // A successful startup first, so the client holds a connection when the 401 arrives.
            await Send(new ServerRequest(_server, _container.Resolve<IConfiguration>()));
            // From here on the server answers every request with 401.
            _teamServer.AnswerStatus = HttpStatusCode.Unauthorized;

            var refused = await Send(new ServerUpdateRequest(_server, _server.SupplementalData));
            // This send never reaches the server, as the request count of 2 shows; the client
            // answers it with Failure itself.
            var paused = await Send(new ServerUpdateRequest(_server, _server.SupplementalData));

            Assert.Equal(ResponseStatus.AuthenticationError, refused.Status);
            Assert.Equal(ResponseStatus.Failure, paused.Status);
            Assert.Equal(2, _teamServer.Requests.Count);
            // The tray is told Disconnected with the 401 code, and its status reads Disconnected
            // afterwards.
            Assert.Equal(new[] { "Connected 0", "Disconnected 401" }, TeamServerMessages());
            Assert.Equal(TeamServerStatus.Disconnected, _container.Resolve<IRemoteTrayController>().GetTeamServerStatus());
        }

        /// <summary>
        /// A server update succeeds only on 204 (the first test); other answers are request errors the
        /// tray is sent, and a 401 before any success pauses sending without a connection to drop.
        /// </summary>
        [Theory]
        [InlineData(HttpStatusCode.OK, ResponseStatus.Failure, "HTTP_Other", 2)]
        [InlineData(HttpStatusCode.InternalServerError, ResponseStatus.Failure, "HTTP_Other", 2)]
        [InlineData(HttpStatusCode.Unauthorized, ResponseStatus.AuthenticationError, null, 1)]
        public async Task ServerUpdateAnswersReachTheTrayAsTheClientRoutesThem(HttpStatusCode answer, ResponseStatus status, string trayMessage, int sent)
        {
            // No startup precedes the update here, so the client has never been connected when
            // this answer arrives.
            _teamServer.AnswerStatus = answer;

            var response = await Send(new ServerUpdateRequest(_server, _server.SupplementalData));
            // Shows whether sending paused: after 200 or 500 this send reaches the server (count
            // 2), after 401 it does not (count 1).
            await Send(new ServerUpdateRequest(_server, _server.SupplementalData));

            Assert.Equal(status, response.Status);
            Assert.Equal(sent, _teamServer.Requests.Count);
            // Team server messages come first, then CoreError types; after 401 both lists are
            // empty, so FirstOrDefault yields null.
            Assert.Equal(trayMessage, TeamServerMessages().Concat(ErrorMessages()).FirstOrDefault());
        }

        /// <summary>
        /// Resolved again on every send; the paused second send in the authentication test shows
        /// these resolutions share the client's state.
        /// </summary>
        private Task<TeamServerResponse> Send(TeamServerBaseRequest request) =>
            _container.Resolve<ITeamServerCommunication>().SendRequest(request, CancellationToken.None);

        private static void AssertJson(JObject expected, string body) =>
            Assert.True(JToken.DeepEquals(expected, JObject.Parse(body)), body);

        /// <summary>
        /// Asking from DateTime.MinValue returns every queued message; a null result counts as
        /// none.
        /// </summary>
        private IEnumerable<ServiceMessage> TrayMessages() =>
            _container.Resolve<IRemoteTrayController>().GetQueuedMessages(DateTime.MinValue) ?? new List<ServiceMessage>();

        private string[] TeamServerMessages() =>
            TrayMessages().OfType<TeamServerUpdateMessage>().Select(m => $"{m.TeamServerStatus} {m.StatusCode}").ToArray();

        private string[] ErrorMessages() =>
            TrayMessages().OfType<CoreError>().Select(m => m.ErrorType.ToString()).ToArray();

        public void Dispose()
        {
            // The container goes first, then the server, then the variables are restored.
            _container.Dispose();
            _teamServer.Dispose();
            foreach (var saved in _savedEnvironment)
            {
                Environment.SetEnvironmentVariable(saved.Key, saved.Value);
            }
        }

        private void SetEnvironment(string name, string value)
        {
            // Only the first change of a name saves the prior value, so a second call cannot
            // overwrite it with a test value.
            if (!_savedEnvironment.ContainsKey(name))
            {
                _savedEnvironment[name] = Environment.GetEnvironmentVariable(name);
            }

            Environment.SetEnvironmentVariable(name, value);
        }
    }
}
