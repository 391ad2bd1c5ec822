using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autofac;
using NLog.Config;
using NLog.Targets;
using Telrario.AgentServices;
using Telrario.AgentServices.Jobs;
using Telrario.AgentServices.Model;
using Telrario.AgentServices.Registries;
using Telrario.AgentServices.Telemetry.Metrics.Counters;
using Telrario.Common.Autofac;
using Telrario.Common.Logs;
using Telrario.Common.Processing;
using Telrario.Common.Telemetry.Data.Counters;
using Telrario.RemoteServices.DataContracts;
using Xunit;

namespace Telrario.Tests
{
    /// <summary>
    /// The service's background jobs, each run once through Process as the container builds it.
    /// </summary>
    [Collection("Process environment")]
    public class JobsTests : IDisposable
    {
        private readonly IContainer _container = new ContainerBuilder().WithTelrarioConventions().AddRegistry<AgentServicesRegistry>().Build();
        private readonly MemoryTarget _log = new MemoryTarget("jobs") { Layout = "${level}|${message}" };

        public JobsTests()
        {
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(_log);
            NLogManager.ConfigureForTesting(config);
        }

        [Fact]
        public void IisTelemetryJobCountsTheServiceDatasApplicationsAndPools()
        {
            _container.Resolve<ServiceManagerState>().Status = ServiceManagerStatus.Running;
            var data = _container.Resolve<IServiceData>();
            data.IsIISPresent = true;
            data.IISFullServer = new ServerDefinition("iis10", @"C:\Windows\System32\inetsrv\w3wp.exe", "web-01");
            foreach (var path in new[] { @"C:\a\", @"C:\b\", @"C:\c\" })
            {
                data.IISFullServer.Applications.Add(new ApplicationDefinition(path));
            }
            data.IISFullServer.Applications[@"C:\a\"].AppUpdate.SetRequestCount(3);
            data.IISFullServer.Applications[@"C:\b\"].AppUpdate.SetRequestCount(1);
            AddPool(data, "A", "v4.0", 3, AppPoolStatus.ProfilerAttached);
            AddPool(data, "B", "v2.0", 1, AppPoolStatus.None);
            AddPool(data, "C", "v4.0", 5, AppPoolStatus.ProfilerAttached);
            AddPool(data, "D", null, 0, AppPoolStatus.NotAnalyzedNoManaged);

            Job<IisServerTelemetryCollectionJob>().Process(CancellationToken.None, new BackgroundJobContext()).Wait();

            var expected = new Dictionary<Type, int>
            {
                { typeof(IisServerTotalApplicationCounter), 3 }, { typeof(IisServerTotalAnalyzedApplicationCounter), 2 },
                { typeof(IisServerTotalAppPoolCounter), 4 }, { typeof(IisServerTotalAppPoolWithAgentCounter), 2 },
                { typeof(IisServerClr4AppPoolCounter), 2 }, { typeof(IisServerClr4ApplicationCounter), 8 },
                { typeof(IisServerClr2AppPoolCounter), 1 }, { typeof(IisServerClr2ApplicationCounter), 1 },
                { typeof(IisServerMinApplicationsPerAppPoolCounter), 0 }, { typeof(IisServerMaxApplicationsPerAppPoolCounter), 5 },
                { typeof(IisServerMedianApplicationsPerAppPoolCounter), 1 },
            };
            Assert.Equal(expected, expected.ToDictionary(e => e.Key, e => (int)Current(e.Key)));
        }

        [Fact]
        public void IisTelemetryJobWithdrawsItsCountersWhenNoIisServerWasFound()
        {
            _container.Resolve<ServiceManagerState>().Status = ServiceManagerStatus.Running;
            var total = _container.Resolve<IisServerTotalApplicationCounter>();
            total.SetCurrentCount(4);

            Job<IisServerTelemetryCollectionJob>().Process(CancellationToken.None, new BackgroundJobContext()).Wait();

            Assert.Null(Current(typeof(IisServerTotalApplicationCounter)));
        }

        [Fact]
        public void MemoryLeakDetectionJobReadsTheServicesCountersAndWarnsOnlyAboutCommittedMemory()
        {
            var context = new BackgroundJobContext();
            var counters = _container.Resolve<IMetricCounterCollection>().GetCounters().Result;

            Job<MemoryLeakDetectionJob>().Process(CancellationToken.None, context).Wait();

            Assert.NotEmpty(counters);
            Assert.False(context.IsFurtherExecutionSuppressed);
            var committedMb = counters.TryGetValue("Service.Gc.Committed.Bytes.Current", out var bytes) ? bytes / (1024 * 1024) : 0;
            Assert.Equal(committedMb > 3, _log.Logs.Any(l => l.StartsWith("Warn|") && l.Contains("memory has been committed")));
        }

        private T Job<T>() where T : IBackgroundJob => _container.Resolve<IEnumerable<IBackgroundJob>>().OfType<T>().Single();

        private decimal? Current(Type counterType)
        {
            var result = ((IMetricCounter)_container.Resolve(counterType)).GetCurrentValue().Result;
            return result.IsSuccess ? result.Value : (decimal?)null;
        }

        private static void AddPool(IServiceData data, string name, string clr, int apps, AppPoolStatus status)
        {
            data.AppPools[name] = new AppPoolInfo(name, true, true, "ApplicationPoolIdentity", clr, name) { AppCount = apps, Status = status };
        }

        public void Dispose()
        {
            NLogManager.ConfigureForTesting(new LoggingConfiguration());
            _container.Dispose();
        }
    }
}
