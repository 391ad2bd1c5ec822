/*
 * Tests the agent service's background jobs by running each one once through Process and checking
 * what it leaves behind: counter values, the job context, or warnings captured from the log. Every
 * test gets its own container built from the service registry, so jobs come with their real
 * dependencies unless a test builds one by hand with a fixed metrics provider. All log levels go
 * to an in-memory target whose lines start with the level and a bar, and the assertions match on
 * that prefix. Dispose resets the logging configuration, which is process-wide, so it does not
 * carry into the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using NLog.Config;
using NLog.Targets;
using Telrario.AgentServices;
using Telrario.AgentServices.Jobs;
using Telrario.AgentServices.Model;
using Telrario.AgentServices.Registries;
using Telrario.AgentServices.SystemMetrics;
using Telrario.AgentServices.Telemetry.Metrics.Counters;
using Telrario.Common.Autofac;
using Telrario.Common.Logs;
using Telrario.Common.Processing;
using Telrario.Common.Telemetry.Data.Counters;
using Telrario.Common.Utilities;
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
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets a fresh container
        /// and any singleton state it holds.
        /// </summary>
        private readonly IContainer _container = new ContainerBuilder().WithTelrarioConventions().AddRegistry<AgentServicesRegistry>().Build();
        /// <summary>
        /// The "${level}|${message}" layout is what lets the assertions pick out warnings with
        /// StartsWith("Warn|").
        /// </summary>
        private readonly MemoryTarget _log = new MemoryTarget("jobs") { Layout = "${level}|${message}" };

        public JobsTests()
        {
            // Every level is routed to the memory target, so the tests see debug and info lines as
            // well as warnings.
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

            // Four pools with 3, 1, 5 and 0 applications give the expected figures. Two pools have
            // the profiler attached. Clr4 covers A and C, with 3 + 5 = 8 applications. Clr2 covers
            // B, with 1. The minimum is 0 and the maximum is 5. The expected median, 1, is the
            // lower middle of the sorted counts 0, 1, 3, 5. Of the three applications, 2 were
            // given request counts, and 2 is the expected analyzed count.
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
            // Both sides share the keys, so a mismatch shows every counter at once. The int cast
            // throws if a counter reports no value.
            Assert.Equal(expected, expected.ToDictionary(e => e.Key, e => (int)Current(e.Key)));
        }

        [Fact]
        public void IisTelemetryJobWithdrawsItsCountersWhenNoIisServerWasFound()
        {
            _container.Resolve<ServiceManagerState>().Status = ServiceManagerStatus.Running;
            var total = _container.Resolve<IisServerTotalApplicationCounter>();
            // The counter starts at a known value, so the null below shows the job actively
            // withdrew it rather than never setting it.
            total.SetCurrentCount(4);

            Job<IisServerTelemetryCollectionJob>().Process(CancellationToken.None, new BackgroundJobContext()).Wait();

            Assert.Null(Current(typeof(IisServerTotalApplicationCounter)));
        }

        [Fact]
        public void MemoryLeakDetectionJobReadsTheServicesCountersAndWarnsOnlyAboutCommittedMemory()
        {
            var context = new BackgroundJobContext();
            // The counters are read before the job runs, so the committed figure used below is the
            // one from before the run.
            var counters = _container.Resolve<IMetricCounterCollection>().GetCounters().Result;

            Job<MemoryLeakDetectionJob>().Process(CancellationToken.None, context).Wait();

            Assert.NotEmpty(counters);
            Assert.False(context.IsFurtherExecutionSuppressed);
            // When the key is missing the figure falls back to 0, and the test then expects no
            // warning. The threshold is 3 × 1024 MB.
            var committedMb = counters.TryGetValue("Service.Gc.Committed.Bytes.Current", out var bytes) ? bytes / (1024 * 1024) : 0;
            Assert.Equal(committedMb > 3 * 1024, _log.Logs.Any(l => l.StartsWith("Warn|") && l.Contains("memory has been committed")));
        }

        [Theory]
        [InlineData(50, false)]
        [InlineData(4096, true)]
        public void MemoryLeakDetectionJobWarnsOnlyWhenCommittedMemoryPassesThreeGigabytes(long committedMb, bool warns)
        {
            var committed = new GcCommittedBytes();
            // 50 MB stays under the 3072 MB line. 4096 MB passes it, so only the second case
            // expects a warning.
            committed.Set(committedMb * 1024 * 1024);

            // The job is given a collection holding only this one counter, so the committed figure
            // is the only input it reads.
            new MemoryLeakDetectionJob(new MetricCounterCollection(new IMetricCounter[] { committed })).Process(CancellationToken.None, new BackgroundJobContext()).Wait();

            Assert.Equal(warns, _log.Logs.Any(l => l.StartsWith("Warn|") && l.Contains("memory has been committed")));
        }

        /// <summary>
        /// 6% of 32 GB virtual and 16 GB physical memory free, under both percent thresholds: 2 GB and
        /// 1 GB free stay above the 1 GB and 250 MB floors, 512 MB and 128 MB do not.
        /// </summary>
        [Theory]
        [InlineData(2048, 1024, 0)]
        [InlineData(512, 128, 2)]
        public void SystemMetricsJobWarnsAboutMemoryOnlyBelowItsAbsoluteFloors(long freeVirtualMb, long freePhysicalMb, int warnings)
        {
            // Sizes are in KB: 32L << 20 KB is 32 GB of virtual memory, and 16L << 20 KB is 16 GB
            // of physical memory. Because the fixed provider reports no disks, any warnings
            // counted here can only be about memory.
            var metrics = new FixedMetrics(freeVirtualMb * 1024, 32L << 20, freePhysicalMb * 1024, 16L << 20);
            // Only the metrics are fixed. The directory provider, evaluator and change tracker are
            // the container's real ones.
            var job = new SystemMetricsJob(_container.Resolve<ITelrarioDirectoryProvider>(), metrics,
                _container.Resolve<ISystemMetricsEvaluator>(), _container.Resolve<ISystemMetricsChangeTracker>());

            job.Process(CancellationToken.None, new BackgroundJobContext()).Wait();

            Assert.Equal(warnings, _log.Logs.Count(l => l.StartsWith("Warn|") && l.Contains("memory are free")));
        }

        [Fact]
        public void SystemMetricsJobWarnsOnlyAboutThisMachinesFiguresPastItsThresholds()
        {
            var context = new BackgroundJobContext();

            Job<SystemMetricsJob>().Process(CancellationToken.None, context).Wait();

            // Reading /proc/meminfo ties this test to Linux. Virtual memory is counted as RAM plus
            // swap, for both the free and the total figure.
            long availableKb = MemInfoKb("MemAvailable"), totalKb = MemInfoKb("MemTotal");
            long freeVirtualKb = availableKb + MemInfoKb("SwapFree"), totalVirtualKb = totalKb + MemInfoKb("SwapTotal");
            var root = new DriveInfo(Path.GetPathRoot(_container.Resolve<ITelrarioDirectoryProvider>().DataDirectory));
            // Each figure warns only when it is below both its percentage and its absolute floor:
            // 10% and 1 GB for virtual memory, 10% and 250 MB for physical memory, 5% and 5 GiB
            // for the data directory's drive.
            var expected = new[]
            {
                freeVirtualKb < 0.10 * totalVirtualKb && freeVirtualKb < 1024 * 1024 ? "virtual memory" : null,
                availableKb < 0.10 * totalKb && availableKb < 250 * 1024 ? "physical memory" : null,
                root.TotalFreeSpace < 0.05 * root.TotalSize && root.TotalFreeSpace < 5L << 30 ? "Drive " + root.Name : null,
            }.Where(w => w != null);
            Assert.False(context.IsFurtherExecutionSuppressed);
            // The count check rules out extra warnings, and the Contains check below matches each
            // expected warning to a logged line.
            Assert.Equal(expected.Count(), _log.Logs.Count(l => l.StartsWith("Warn|")));
            Assert.All(expected, w => Assert.Contains(_log.Logs, l => l.Contains(w)));
        }

        [Theory]
        [InlineData("physical memory")]
        [InlineData("virtual memory")]
        [InlineData("disk")]
        public void ThisMachinesFiguresCrossAThresholdSetJustAboveThemAndAreLoggedOnTheFirstCrossing(string metric)
        {
            var provider = _container.Resolve<ISystemMetricsProvider>();
            var evaluator = _container.Resolve<ISystemMetricsEvaluator>();
            var tracker = _container.Resolve<ISystemMetricsChangeTracker>();
            var root = Path.GetPathRoot(_container.Resolve<ITelrarioDirectoryProvider>().DataDirectory);
            Func<long, bool> crosses;
            Func<bool, bool> shouldLog;
            long free;
            switch (metric)
            {
                case "physical memory":
                    free = provider.GetFreePhysicalMemoryKb().Result;
                    var totalPhysical = provider.GetTotalPhysicalMemoryKb().Result;
                    // The threshold passed in is compared against free memory in the same KB
                    // units. The final 1.0 argument is the same in all three cases.
                    crosses = threshold => evaluator.HasPhysicalMemoryUsageReachedThreshold(free, totalPhysical, threshold, 1.0);
                    shouldLog = tracker.ShouldLogPhysicalMemoryUsageChange;
                    break;
                case "virtual memory":
                    free = provider.GetFreeVirtualMemoryKb().Result;
                    var totalVirtual = provider.GetTotalVirtualMemoryKb().Result;
                    crosses = threshold => evaluator.HasVirtualMemoryUsageReachedThreshold(free, totalVirtual, threshold, 1.0);
                    shouldLog = tracker.ShouldLogVirtualMemoryUsageChange;
                    break;
                default:
                    // Single throws unless exactly one reported disk has the data directory's root
                    // as its name.
                    var disk = provider.GetDiskInfo().Result.Single(d => d.Name == root);
                    free = disk.FreeSpace;
                    crosses = threshold => evaluator.HasDriveFreeSpaceReachedThreshold(disk.FreeSpace, disk.TotalSize, threshold, 1.0);
                    shouldLog = reached => tracker.ShouldLogLogicalDiskSpaceUsageChange(disk.Name, reached);
                    break;
            }

            // A zero free figure would leave no room to place a threshold just above it.
            Assert.True(free > 0);
            Assert.False(crosses(free));
            // Free memory sitting exactly at the threshold does not count as crossing it, while a
            // threshold one unit higher does.
            Assert.True(crosses(free + 1));
            // The tracker keeps state, so order matters. It reports no change while the figure
            // stays uncrossed, reports true on the first crossing, and reports false on a repeated
            // crossing.
            Assert.Equal(new[] { false, true, false }, new[] { crosses(free), crosses(free + 1), crosses(free + 1) }.Select(shouldLog));
        }

        /// <summary>
        /// Resolves every registered job and requires exactly one of type T, so a job that is
        /// missing from the registry, or registered twice, fails the test.
        /// </summary>
        private T Job<T>() where T : IBackgroundJob => _container.Resolve<IEnumerable<IBackgroundJob>>().OfType<T>().Single();

        private decimal? Current(Type counterType)
        {
            // Each counter is resolved by its concrete type. A result that is not a success is
            // reported as null, meaning the counter has no current value.
            var result = ((IMetricCounter)_container.Resolve(counterType)).GetCurrentValue().Result;
            return result.IsSuccess ? result.Value : (decimal?)null;
        }

        private static void AddPool(IServiceData data, string name, string clr, int apps, AppPoolStatus status)
        {
            // The indexer replaces any pool already stored under the same name.
            data.AppPools[name] = new AppPoolInfo(name, true, true, "ApplicationPoolIdentity", clr, name) { AppCount = apps, Status = status };
        }

        private class GcCommittedBytes : LongMetricValue
        {
            public override string Name => "Service.Gc.Committed.Bytes";
        }

        /// <summary>
        /// Returns the constructor's figures and an empty disk list, so the job under test reads
        /// fixed memory and no drives.
        /// </summary>
        private class FixedMetrics : ISystemMetricsProvider
        {
            private readonly long _freeVirtualKb, _totalVirtualKb, _freePhysicalKb, _totalPhysicalKb;

            public FixedMetrics(long freeVirtualKb, long totalVirtualKb, long freePhysicalKb, long totalPhysicalKb)
            {
                (_freeVirtualKb, _totalVirtualKb, _freePhysicalKb, _totalPhysicalKb) = (freeVirtualKb, totalVirtualKb, freePhysicalKb, totalPhysicalKb);
            }

            public Task<long> GetTotalPhysicalMemoryKb(CancellationToken cancellationToken = default) => Task.FromResult(_totalPhysicalKb);
            public Task<long> GetFreePhysicalMemoryKb(CancellationToken cancellationToken = default) => Task.FromResult(_freePhysicalKb);
            public Task<long> GetTotalVirtualMemoryKb(CancellationToken cancellationToken = default) => Task.FromResult(_totalVirtualKb);
            public Task<long> GetFreeVirtualMemoryKb(CancellationToken cancellationToken = default) => Task.FromResult(_freeVirtualKb);
            public Task<IReadOnlyList<ILogicalDiskInfo>> GetDiskInfo(CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<ILogicalDiskInfo>>(new ILogicalDiskInfo[0]);
        }

        private static long MemInfoKb(string key)
        {
            // Lines look like "MemTotal:  16384 kB", so the second token is the value in kB.
            // Single throws if the key is absent.
            var line = File.ReadAllLines("/proc/meminfo").Single(l => l.StartsWith(key + ":"));
            return long.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
        }

        public void Dispose()
        {
            // Logging is reset before the container is disposed, so later tests do not keep
            // writing into this memory target.
            NLogManager.ConfigureForTesting(new LoggingConfiguration());
            _container.Dispose();
        }
    }
}
