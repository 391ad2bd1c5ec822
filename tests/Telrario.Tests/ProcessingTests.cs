using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Telrario.Common.Autofac;
using Telrario.Common.Logs;
using Telrario.Common.Logs.Internal.Util;
using Telrario.Common.Processing;
using Telrario.Common.Registries;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using Xunit;

namespace Telrario.Tests
{
    public class ProcessingTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public void ManagerFromTheRegistriesRunsJobsAndServersUntilShutdown()
        {
            var job = new RecordingJob(TimeSpan.FromMilliseconds(20));
            var server = new WaitingServer();
            var builder = CreateBuilder();
            builder.RegisterInstance(job).As<IBackgroundJob>();
            builder.RegisterInstance(server).As<IProcessingServer>();

            using (var container = builder.Build())
            {
                var manager = container.Resolve<IProcessingServerManager>();
                manager.StartProcessing();

                Assert.True(server.Started.Wait(Wait));
                Assert.True(job.WaitForRuns(3, Wait));

                manager.Shutdown();

                Assert.True(server.Stopped.IsSet);
                int runs = job.Runs.Count;
                Thread.Sleep(100);
                Assert.Equal(runs, job.Runs.Count);
                Assert.Throws<Exception>(() => manager.StartProcessing());
            }
        }

        [Theory]
        [InlineData(typeof(IRuntimeUtil))]
        [InlineData(typeof(ITelrarioDirectoryProvider))]
        [InlineData(typeof(ILoggingConfigurationBridge))]
        [InlineData(typeof(IDisableAgentPublisher))]
        [InlineData(typeof(IProcessingServerManager))]
        [InlineData(typeof(ILoggingScopeManager))]
        [InlineData(typeof(ILogFileNameFormatter))]
        [InlineData(typeof(ILogFileUniqueId))]
        public void CommonRegistryResolvesWhatItRegistersAsSingleInstances(Type service)
        {
            var builder = CreateBuilder();

            using (var container = builder.Build())
            {
                Assert.Same(container.Resolve(service), container.Resolve(service));
            }
        }

        [Fact]
        public void BackgroundJobRunsAtOnceThenEveryIntervalUntilCancelled()
        {
            var interval = TimeSpan.FromMilliseconds(200);
            var job = new RecordingJob(interval);
            var context = new ProcessingServerContext("job");
            var cancellation = new CancellationTokenSource();
            var started = DateTime.UtcNow;

            var processing = new BackgroundJobProcessingServer(job).Process(cancellation.Token, context);

            Assert.True(job.WaitForRuns(3, Wait));
            cancellation.Cancel();
            Assert.ThrowsAny<OperationCanceledException>(() => processing.GetAwaiter().GetResult());

            var runs = job.Runs.ToArray();
            Assert.True(runs[0] - started < interval);
            Assert.All(runs.Zip(runs.Skip(1), (a, b) => b - a), gap => Assert.True(gap >= interval - TimeSpan.FromMilliseconds(20)));
            Assert.False(context.ProcessingServerShutdownRequested);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OneTimeJobRunsOnceThroughTheWorkerEvenWhenItFails(bool fails)
        {
            var job = new OnceJob(fails);
            var taskWrap = new RecordingTaskWrap();
            var worker = new ProcessingServerWorker("once", new BackgroundJobProcessingServer(job), taskWrap);

            worker.StartProcessing(CancellationToken.None);

            Assert.True(worker.WaitForCompletion().Wait(Wait));
            Assert.Equal(1, job.Runs);
            Assert.False(worker.IsActive);
            Assert.Empty(taskWrap.Delays);
        }

        [Fact]
        public void WorkerBacksOffOnConsecutiveErrorsAndStopsTheServerAfterFive()
        {
            var server = new FailingServer();
            var taskWrap = new RecordingTaskWrap();
            var worker = new ProcessingServerWorker("failing", server, taskWrap);

            worker.StartProcessing(CancellationToken.None);

            Assert.True(worker.WaitForCompletion().Wait(Wait));
            Assert.Equal(5, server.Calls);
            Assert.Equal(5, worker.ErrorStreak);
            Assert.Equal(new[] { 4.0, 8.0, 16.0 }, taskWrap.Delays.Select(d => d.TotalMinutes));
            Assert.True(server.Disposed);
        }

        private class RecordingJob : IBackgroundJob
        {
            public RecordingJob(TimeSpan interval) => Interval = interval;

            public TimeSpan Interval { get; }

            public string Name => "RecordingJob";

            public ConcurrentQueue<DateTime> Runs { get; } = new ConcurrentQueue<DateTime>();

            public Task Process(CancellationToken cancellationToken, BackgroundJobContext jobContext)
            {
                Runs.Enqueue(DateTime.UtcNow);
                return Task.CompletedTask;
            }

            public bool WaitForRuns(int count, TimeSpan timeout) => SpinWait.SpinUntil(() => Runs.Count >= count, timeout);
        }

        private class OnceJob : OneTimeBackgroundJob
        {
            private readonly bool _fails;

            public OnceJob(bool fails) => _fails = fails;

            public override string Name => "OnceJob";

            public int Runs { get; private set; }

            protected override Task ProcessOnce(CancellationToken cancellationToken, BackgroundJobContext jobContext)
            {
                Runs++;
                return _fails ? throw new InvalidOperationException("job failed") : Task.CompletedTask;
            }
        }

        private class WaitingServer : IProcessingServer
        {
            public ManualResetEventSlim Started { get; } = new ManualResetEventSlim();

            public ManualResetEventSlim Stopped { get; } = new ManualResetEventSlim();

            public string Name => "WaitingServer";

            public async Task Process(CancellationToken cancellationToken, ProcessingServerContext processingServerContext)
            {
                Started.Set();
                try
                {
                    await Task.Delay(Timeout.Infinite, cancellationToken);
                }
                finally
                {
                    Stopped.Set();
                }
            }
        }

        private class FailingServer : IProcessingServer, IDisposable
        {
            public int Calls { get; private set; }

            public bool Disposed { get; private set; }

            public string Name => "FailingServer";

            public Task Process(CancellationToken cancellationToken, ProcessingServerContext processingServerContext)
            {
                Calls++;
                throw new InvalidOperationException("server failed");
            }

            public void Dispose() => Disposed = true;
        }

        private class RecordingTaskWrap : ITaskWrap
        {
            public List<TimeSpan> Delays { get; } = new List<TimeSpan>();

            public Task Delay(int ms, CancellationToken cancellationToken = default) => Delay(TimeSpan.FromMilliseconds(ms), cancellationToken);

            public Task Delay(TimeSpan timeSpan, CancellationToken cancellationToken = default)
            {
                Delays.Add(timeSpan);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// The common registries as the service adds them, with what the service itself registers.
        /// </summary>
        private static ContainerBuilder CreateBuilder()
        {
            Environment.SetEnvironmentVariable("TELRARIO_AGENT_TELEMETRY_OPTOUT", "true");
            var builder = new ContainerBuilder().WithTelrarioConventions()
                .AddRegistry<CommonRegistry>().AddRegistry<ConfigurationRegistry>().AddRegistry<TelemetryRegistry>();
            builder.RegisterType<StubEventLogger>().As<IEventLogger>();
            builder.RegisterType<NetFrameworkInProcessVersionProvider>().As<INetFrameworkVersionProvider>();
            return builder;
        }

        private class StubEventLogger : IEventLogger
        {
            public void LogEvent(TelrarioLogLevel logLevel, string eventMessage)
            {
            }
        }
    }
}
