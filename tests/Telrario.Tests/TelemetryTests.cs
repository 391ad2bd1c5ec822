/*
 * Checks the agent's telemetry against a local HttpListener. It covers the counters the
 * registrations compute, the metrics processing server sending them, the opt-out and
 * ignored-certificate switches, how each HTTP answer is classed, the first-start notice and the
 * filtering of counters. Each test gets a fresh temporary data directory and cleared opt-out
 * variables, and BuildContainer assembles the common, configuration and telemetry registries.
 * Containers and endpoints go into _disposables and changed variables into _savedEnvironment, so
 * Dispose can close them, restore the variables and delete the folder. Belonging to the "Process
 * environment" collection keeps xUnit from running it alongside other classes in that collection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json.Linq;
using Telrario.Common.Autofac;
using Telrario.Common.Processing;
using Telrario.Common.Registries;
using Telrario.Common.Telemetry;
using Telrario.Common.Telemetry.Clients;
using Telrario.Common.Telemetry.Data.Counters;
using Telrario.Common.Telemetry.Data.Counters.Implementations;
using Telrario.Common.Telemetry.Models;
using Telrario.Common.Telemetry.Services.Metrics;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using Xunit;

namespace Telrario.Tests
{
    /// <summary>
    /// The telemetry endpoint is a local HttpListener on 127.0.0.1, reached through
    /// TELRARIO_AGENT_TELEMETRY_URL.
    /// </summary>
    [Collection("Process environment")]
    public class TelemetryTests : IDisposable
    {
        /// <summary>
        /// Upper bound for waiting on the endpoint's first request and on one processing pass; a
        /// passing run returns as soon as that happens.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        /// <summary>
        /// A new folder name per test instance, so no test sees another's .first-startup marker.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "telrario-telemetry-" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<string, string> _savedEnvironment = new Dictionary<string, string>();
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public TelemetryTests()
        {
            Directory.CreateDirectory(_directory);
            SetEnvironment(TelrarioDirectoryProvider.TelrarioDataDirectory, _directory);
            // Setting null removes the variable, so an opt-out set on the machine cannot silence
            // the sends these tests expect.
            SetEnvironment("TELRARIO_AGENT_TELEMETRY_OPTOUT", null);
            SetEnvironment("TELRARIO_DOTNET_TELEMETRY_OPTOUT", null);
        }

        [Fact]
        public void TheServiceRegistrationsSendTheRunningProcessCountersToTheTelemetryEndpoint()
        {
            var endpoint = StartEndpoint(HttpStatusCode.OK);
            var container = BuildContainer();

            // Only the first request time is marked valid, so firstRequestMsecs is reported and
            // profilerInitializationMsecs is left out, as asserted below.
            container.Resolve<IAgentStartupMetricTracker>().UpdateMetrics(new AgentStartupTimings { ValidFirstRequestTime = true, FirstRequestTime = 42 });

            var counters = container.Resolve<IMetricCounterCollection>().GetCounters().Result;
            Assert.Equal(42, counters["firstRequestMsecs.Current"]);
            Assert.False(counters.ContainsKey("profilerInitializationMsecs.Current"));
            // Expected uptime in seconds from the process start time; the 60 second margin either
            // side absorbs the gap between the two readings.
            var uptime = (DateTime.Now - Process.GetCurrentProcess().StartTime).TotalSeconds;
            Assert.InRange((double)counters["Process.Uptime.Seconds.Current"], uptime - 60, uptime + 60);
            Assert.True(counters["Process.Memory.Physical.Bytes.Current"] > 0);
            Assert.True(counters["Process.Memory.Physical.Bytes.Maximum"] >= counters["Process.Memory.Physical.Bytes.Current"]);
            Assert.True(counters["Process.Processor.TotalTime.Milliseconds.Current"] > 0);

            var manager = container.Resolve<IProcessingServerManager>();
            // Starting processing leads to the metrics send; TryTake blocks up to 30 seconds for
            // the endpoint to record it, and request is set only when it returns true.
            manager.StartProcessing();
            Assert.True(endpoint.Received.TryTake(out var request, Wait));
            manager.Shutdown();

            Assert.StartsWith("/api/v1/telemetry/metrics/dotnet/", request.Path);
            Assert.EndsWith("/counters", request.Path);
            Assert.StartsWith("TelrarioNetFrameworkAgent/", request.UserAgent);
            // The body is a JSON array holding a single measurement, whose instance is 64
            // lowercase hex characters.
            var payload = (JObject)JArray.Parse(request.Body).Single();
            Assert.Matches("^[0-9a-f]{64}$", (string)payload["instance"]);
            Assert.Equal("v1", (string)payload["tags"]["tagsVersion"]);
            Assert.True((decimal)payload["fields"]["Process.Uptime.Seconds.Current"] > 0);
            Assert.True((decimal)payload["fields"]["Process.Memory.Physical.Bytes.Current"] > 0);
        }

        [Fact]
        public void TheServiceRegistrationsReportTheRuntimesGcCommittedAndReservedBytes()
        {
            // No endpoint is started; only the counter values are computed.
            var counters = BuildContainer().Resolve<IMetricCounterCollection>().GetCounters().Result;

            Assert.All(new[] { "Committed", "Reserved" }, gc =>
            {
                // Each GC figure is offered both as a Current and as a Maximum counter.
                Assert.True(counters.ContainsKey($"Service.Gc.{gc}.Bytes.Current"));
                Assert.True(counters.ContainsKey($"Service.Gc.{gc}.Bytes.Maximum"));
            });
        }

        [Theory]
        [InlineData("TELRARIO_AGENT_TELEMETRY_OPTOUT", "true", 200, 0)]
        [InlineData("TELRARIO_DOTNET_TELEMETRY_OPTOUT", " 1 ", 200, 0)]
        [InlineData("TELRARIO__API__CERTIFICATE__IGNORE_CERT_ERRORS", "true", 200, 0)] // never sent then
        [InlineData(null, null, 400, 1)] // a permanent error: sent once, then no more
        public void TheOptOutIgnoredCertificateErrorsOrAPermanentErrorStopTheSending(string variable, string value, int status, int sent)
        {
            // The endpoint runs in every row, so a count of 0 in the first three rows shows the
            // client held back rather than failed to connect.
            var endpoint = StartEndpoint((HttpStatusCode)status);
            if (variable != null)
            {
                SetEnvironment(variable, value);
            }

            var container = BuildContainer();
            var collector = container.Resolve<IMetricsCollector>();
            collector.Add(Measurement());
            // Records whether the server asked to shut itself down.
            var context = new ProcessingServerContext("metrics");

            // Runs a single Process pass directly, without the processing manager, bounded by the
            // 30 second wait.
            container.Resolve<IEnumerable<IProcessingServer>>().OfType<MetricsProcessingServer>().Single()
                .Process(CancellationToken.None, context).Wait(Wait);

            // Every row ends with a shutdown request: after opt-out, with certificate errors
            // ignored, or after the one 400 answer.
            Assert.True(context.ProcessingServerShutdownRequested);
            Assert.Equal(sent, endpoint.Received.Count);
            collector.Add(Measurement());
            // Once shut down, the collector yields nothing: even with a measurement just added,
            // BlockingTake waits until the 100 ms token cancels and throws.
            Assert.Throws<OperationCanceledException>(() => collector.BlockingTake(new CancellationTokenSource(100).Token));
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData(" TRUE ", true)]
        [InlineData("1", true)]
        [InlineData("yes", false)]
        [InlineData("0", false)]
        [InlineData("01", false)]
        public void OnlyTrueOrOneOptsOut(string value, bool optOut)
        {
            // A trimmed, case-insensitive "true" or exactly "1" opts out; "yes", "0", "01" and an
            // unset variable do not.
            SetEnvironment("TELRARIO_AGENT_TELEMETRY_OPTOUT", value);

            Assert.Equal(optOut, new TelemetryOptOut(new EnvironmentWrap()).IsOptOutActive());
        }

        [Theory]
        [InlineData(200, TelemetrySubmissionResult.Success)]
        [InlineData(400, TelemetrySubmissionResult.PermanentError)]
        [InlineData(404, TelemetrySubmissionResult.PermanentError)]
        [InlineData(429, TelemetrySubmissionResult.TransientError)]
        [InlineData(503, TelemetrySubmissionResult.TransientError)]
        [InlineData(0, TelemetrySubmissionResult.PermanentError)] // nothing listens: the send fails
        public void TheEndpointsAnswerDecidesWhetherToRetry(int status, TelemetrySubmissionResult expected)
        {
            // Status 0 means nothing listens: the URL names a port found free and then released,
            // so the connection fails.
            if (status == 0)
            {
                SetEnvironment(TelemetryClientFactory.TelemetryUrlEnvironmentVariableName, "http://127.0.0.1:" + FreePort() + "/");
            }
            else
            {
                StartEndpoint((HttpStatusCode)status);
            }

            // 200 is Success; 429 and 503 are transient and worth retrying; 400, 404 and a failed
            // connection are permanent.
            var result = BuildContainer().Resolve<ITelemetryService>().SubmitMeasurement(Measurement()).Result;

            Assert.Equal(expected, result);
        }

        [Fact]
        public void TheTelemetryNoticeIsWrittenOncePerDataDirectory()
        {
            // The disclaimer job is picked out of all registered background jobs.
            var job = BuildContainer().Resolve<IEnumerable<IBackgroundJob>>().OfType<TelemetryDisclaimerJob>().Single();
            var output = new StringWriter();
            // Console output is captured, and the previous writer is put back in finally so a
            // failing run does not leave later tests writing into this StringWriter.
            var console = Console.Out;
            Console.SetOut(output);
            string first;
            try
            {
                job.Process(CancellationToken.None, new BackgroundJobContext()).Wait();
                first = output.ToString();
                // The second run must print nothing more, since the first left the .first-startup
                // marker in the data directory.
                job.Process(CancellationToken.None, new BackgroundJobContext()).Wait();
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.True(File.Exists(Path.Combine(_directory, ".first-startup")));
            // The notice names the opt-out variable and is printed only when the process runs
            // interactively.
            Assert.Equal(Environment.UserInteractive, first.Contains("TELRARIO_DOTNET_TELEMETRY_OPTOUT"));
            Assert.Equal(first, output.ToString());
        }

        [Fact]
        public void TheCollectionLeavesOutCountersWithoutAValueOrThatFail()
        {
            var set = new TestValue("set");
            set.Set(5);
            // Three counters: one with a value of 5, one never set, and one whose read throws.
            var collection = new MetricCounterCollection(new IMetricCounter[] { set, new TestValue("unset"), new FailingCounter() });

            var counters = collection.GetCounters().Result;

            // Only the set counter survives, its name suffixed with .Current; the unset and
            // failing ones are dropped without the call failing.
            Assert.Equal(new Dictionary<string, decimal> { { "set.Current", 5 } }, counters);
            var context = new BackgroundJobContext();
            // With no counters at all, the reporting job suppresses its own further runs.
            new ReportCountersJob(new MetricCounterCollection(new IMetricCounter[0])).Process(CancellationToken.None, context).Wait();
            Assert.True(context.IsFurtherExecutionSuppressed);
        }

        public void Dispose()
        {
            // Containers and endpoints are closed before the variables are restored and the folder
            // deleted.
            foreach (var disposable in _disposables)
            {
                disposable.Dispose();
            }

            foreach (var saved in _savedEnvironment)
            {
                Environment.SetEnvironmentVariable(saved.Key, saved.Value);
            }

            Directory.Delete(_directory, true);
        }

        /// <summary>
        /// The registries the service adds, in its order, less those of the team server, mediator and
        /// remote services, which the telemetry types do not use; the in-process .NET version provider
        /// stands where the service registers its own.
        /// </summary>
        private IContainer BuildContainer()
        {
            // Must be called after the endpoint and variables are set, since a test's expectations
            // depend on what the container reads from them.
            var builder = new ContainerBuilder().WithTelrarioConventions()
                .AddRegistry<CommonRegistry>()
                .AddRegistry<ConfigurationRegistry>()
                .AddRegistry<TelemetryRegistry>();
            builder.Register(c => new RegistryWrap(c.Resolve<IRuntimeUtil>(), null)).As<IRegistryWrap>();
            builder.RegisterType<NetFrameworkInProcessVersionProvider>().As<INetFrameworkVersionProvider>();
            var container = builder.Build();
            // Tracked so Dispose closes it; one test may build more than one container.
            _disposables.Add(container);
            return container;
        }

        /// <summary>
        /// One "counters" measurement with a single counter, enough for one request.
        /// </summary>
        private static TelemetryMeasurement Measurement() =>
            new TelemetryMeasurement("counters", new Dictionary<string, decimal> { { "Test.Current", 1 } });

        private Endpoint StartEndpoint(HttpStatusCode status)
        {
            var endpoint = new Endpoint(FreePort(), status);
            _disposables.Add(endpoint);
            // The telemetry client reads its URL from this variable, so the endpoint has to be
            // started before BuildContainer.
            SetEnvironment(TelemetryClientFactory.TelemetryUrlEnvironmentVariableName, endpoint.Url);
            return endpoint;
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port; stopping the listener releases it for the
            // endpoint or leaves it unused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void SetEnvironment(string name, string value)
        {
            // Only the first change of a name saves its prior value, so restoring always returns
            // the value from before the test.
            if (!_savedEnvironment.ContainsKey(name))
            {
                _savedEnvironment[name] = Environment.GetEnvironmentVariable(name);
            }

            Environment.SetEnvironmentVariable(name, value);
        }

        private class ReceivedRequest
        {
            public string Path { get; set; }

            public string UserAgent { get; set; }

            public string Body { get; set; }
        }

        /// <summary>
        /// Records each request and answers with a fixed status.
        /// </summary>
        private class Endpoint : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();

            public Endpoint(int port, HttpStatusCode status)
            {
                // HttpListener prefixes must end in a slash; the same string is what the client is
                // pointed at.
                Url = "http://127.0.0.1:" + port + "/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // Requests are handled one at a time on a background task until Dispose closes the
                // listener.
                Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        var context = await _listener.GetContextAsync();
                        using (var reader = new StreamReader(context.Request.InputStream))
                        {
                            // The request is recorded before it is answered, so by the time the
                            // client has its status the entry is already in Received.
                            Received.Add(new ReceivedRequest
                            {
                                Path = context.Request.Url.AbsolutePath,
                                UserAgent = context.Request.UserAgent,
                                Body = reader.ReadToEnd()
                            });
                        }

                        context.Response.StatusCode = (int)status;
                        context.Response.Close();
                    }
                });
            }

            public string Url { get; }

            public BlockingCollection<ReceivedRequest> Received { get; } = new BlockingCollection<ReceivedRequest>();

            public void Dispose() => _listener.Close();
        }

        /// <summary>
        /// A LongMetricValue whose name is given per instance and whose value comes from Set.
        /// </summary>
        private class TestValue : LongMetricValue
        {
            public TestValue(string name) => Name = name;

            public override string Name { get; }
        }

        private class FailingCounter : BaseMetricCounter
        {
            public override string Name => "failing";

            /// <summary>
            /// Throws directly instead of returning a faulted task, the case the collection has to
            /// survive.
            /// </summary>
            public override Task<MetricResult> GetCurrentValue(CancellationToken cancellationToken = default) =>
                throw new InvalidOperationException("no value");
        }
    }
}
