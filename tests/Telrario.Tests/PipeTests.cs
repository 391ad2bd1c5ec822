using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using Autofac;
using Telrario.AgentServices;
using Telrario.AgentServices.Model;
using Telrario.AgentServices.Registries;
using Telrario.AgentServices.Remote;
using Telrario.Common.Autofac;
using Telrario.Common.SensorsMessages;
using Telrario.Common.Serialization;
using Telrario.RemoteServices.DataContracts;
using Xunit;

namespace Telrario.Tests
{
    /// <summary>
    /// The sensors' pipe as the service runs it from ServiceManager's start: messages in the reader's
    /// wire format (4-byte type, 4-byte size counting the 8 header bytes, body) sent over a
    /// NamedPipeClientStream.
    /// </summary>
    [Collection("Process environment")]
    public class PipeTests : IClassFixture<PipeTests.RunningService>
    {
        private const string PipeName = "TelrarioNamedPipe_637EA7BA";
        private const string AppPath = @"C:\sites\shop\";
        private readonly RunningService _service;

        public PipeTests(RunningService service)
        {
            _service = service;
        }

        /// <summary>
        /// One service for the class: a second pipe server on the same name would share the first
        /// one's listening socket under Mono until the first has shut down.
        /// </summary>
        public class RunningService : IDisposable
        {
            private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
            private readonly IContainer _container;
            private readonly string _savedEnable = Environment.GetEnvironmentVariable("TELRARIO__ENABLE");
            private readonly ServiceManager _manager;

            public RunningService()
            {
                Environment.SetEnvironmentVariable("TELRARIO__ENABLE", "true");
                _container = new ContainerBuilder().WithTelrarioConventions().AddRegistry<AgentServicesRegistry>().Build();
                _manager = _container.Resolve<ServiceManager>();
                _manager.Start(new OperatingSystem(PlatformID.Win32NT, new Version(10, 0)), _cancellation.Token);
                Data = _container.Resolve<IServiceData>();
                Tray = _container.Resolve<IRemoteTrayController>();
                var server = new ServerDefinition("iis10", @"C:\Windows\System32\inetsrv\w3wp.exe", "web-01");
                server.Applications.Add(new ApplicationDefinition(AppPath) { Directories = new List<string> { @"C:\sites\shop\java" } });
                Data.IISFullServer = server;
                Data.IsIISPresent = true;
                Data.AppPools["Shop"] = new AppPoolInfo("Shop", true, true, "ApplicationPoolIdentity", "v4.0", "Shop");
            }

            public IServiceData Data { get; }

            public IRemoteTrayController Tray { get; }

            public void Dispose()
            {
                _manager.Stop();
                _cancellation.Cancel();
                _container.Dispose();
                Environment.SetEnvironmentVariable("TELRARIO__ENABLE", _savedEnable);
            }
        }

        [Fact]
        public void EachMessageTypeTakesEffectAndTheChildDirectoryRequestIsAnswered()
        {
            Send(PipeMessageType.ProfilerApiStatus, Encoding.Unicode.GetBytes("{\"AppPoolName\":\"shop\",\"Status\":1}"));
            var expressPath = @"C:\Program Files\IIS Express\iisexpress.exe";
            Send(PipeMessageType.TrayUpdate, Encoding.UTF8.GetBytes(JsonUtil.SerializeObject(new TrayAppUpdate
            {
                ServerPath = expressPath, AppPath = @"C:\dev\blog\", AppName = "Blog", AppStatus = ApplicationStatus.ShouldBeAnalyzed, TotalRequests = 7,
            })));
            var reply = Send(PipeMessageType.RequestChildDirectories, Encoding.UTF8.GetBytes(AppPath));

            var answer = JsonUtil.DeserializeFromBytes<ChildDirectoryList>(reply.Skip(4).ToArray(), Encoding.UTF8);
            Assert.Equal(reply.Length - 4, BitConverter.ToInt32(reply, 0));
            Assert.True(answer.Success);
            Assert.Equal(new[] { @"C:\sites\shop\java" }, answer.Directories);
            Eventually(() => _service.Tray.GetApplicationPools().Any(p => p.Name == "Shop" && p.PoolStatus == AppPoolStatus.ProfilerAttached));
            Assert.Equal(AppPoolStatus.ProfilerAttached, _service.Data.AppPools["Shop"].Status);
            Eventually(() => _service.Tray.GetIISExpressApplications().Any());
            var app = Assert.Single(_service.Tray.GetIISExpressApplications());
            Assert.Equal(("Blog", @"C:\dev\blog\", ApplicationStatus.ShouldBeAnalyzed, 7), (app.ApplicationName, app.PhysicalPath, app.Status, app.UrlsAnalyzed));
            Assert.True(_service.Data.GetServer(expressPath).IsIISExpress());
        }

        [Theory]
        [InlineData(99, 20)]
        [InlineData((int)PipeMessageType.TrayUpdate, 600)]
        public void AnUnknownTypeOrAnOversizedBodyIsDroppedAndTheServerGoesOn(int type, int bodyLength)
        {
            var body = Encoding.UTF8.GetBytes(JsonUtil.SerializeObject(new TrayAppUpdate
            {
                ServerPath = @"C:\x\iisexpress.exe", AppPath = @"C:\x\", AppName = new string('x', bodyLength), AppStatus = ApplicationStatus.Found,
            }));

            Send((PipeMessageType)type, body, expectReply: false);
            var reply = Send(PipeMessageType.RequestChildDirectories, Encoding.UTF8.GetBytes(@"C:\no\such\app\"));

            Assert.False(JsonUtil.DeserializeFromBytes<ChildDirectoryList>(reply.Skip(4).ToArray(), Encoding.UTF8).Success);
            Assert.Null(_service.Data.GetServer(@"C:\x\iisexpress.exe"));
            Assert.DoesNotContain(_service.Tray.GetIISExpressApplications(), a => a.PhysicalPath == @"C:\x\");
        }

        [Fact]
        public void AMessageWrittenInTwoPiecesIsReadWhole()
        {
            var reply = Send(PipeMessageType.RequestChildDirectories, Encoding.UTF8.GetBytes(AppPath), inTwoPieces: true);

            Assert.Equal(new[] { @"C:\sites\shop\java" }, JsonUtil.DeserializeFromBytes<ChildDirectoryList>(reply.Skip(4).ToArray(), Encoding.UTF8).Directories);
        }

        /// <summary>
        /// The oversized body is read and dropped, so the connection ends without a reply instead of
        /// being reset over unread bytes.
        /// </summary>
        [Fact]
        public void AnOversizedRequestEndsWithoutAReply()
        {
            Assert.Empty(Send(PipeMessageType.RequestChildDirectories, Encoding.UTF8.GetBytes(@"C:\sites\" + new string('a', 600) + @"\")));
        }

        private static byte[] Send(PipeMessageType type, byte[] body, bool expectReply = true, bool inTwoPieces = false)
        {
            using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
            {
                client.Connect(10000);
                var message = BitConverter.GetBytes((int)type).Concat(BitConverter.GetBytes(body.Length + 8)).Concat(body).ToArray();
                var firstPiece = inTwoPieces ? message.Length / 2 : message.Length;
                client.Write(message, 0, firstPiece);
                client.Flush();
                if (inTwoPieces)
                {
                    // The second piece reaches the server apart from the first.
                    Thread.Sleep(200);
                    client.Write(message, firstPiece, message.Length - firstPiece);
                }
                var reply = new MemoryStream();
                if (expectReply)
                {
                    client.CopyTo(reply);
                }
                return reply.ToArray();
            }
        }

        private static void Eventually(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }
    }
}
