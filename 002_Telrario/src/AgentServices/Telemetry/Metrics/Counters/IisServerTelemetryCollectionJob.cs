/*
 * Every run, this job counts IIS applications and app pools from the shared service data and
 * pushes the totals into a set of counter objects. Process first checks that the service manager
 * is running and that IIS data is present. If either check fails, it calls CancelCountReporting on
 * every counter and returns. Otherwise it takes list copies of the pools and applications and sets
 * each counter from them: totals, pools and apps by CLR version, pools with the agent attached,
 * and the min, max and median number of apps per pool.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telrario.AgentServices.Model;
using Telrario.Common.Processing;

namespace Telrario.AgentServices.Telemetry.Metrics.Counters
{
    public class IisServerTelemetryCollectionJob : IBackgroundJob

    {
        /// <summary>
        /// Read on every run; its Status decides whether the job reports counts or cancels them.
        /// </summary>
        private readonly ServiceManagerState _serviceManagerState;

        private readonly IServiceData _serviceData;
        private readonly IisServerTotalApplicationCounter _totalApplicationsCounter;
        private readonly IisServerTotalAnalyzedApplicationCounter _totalAnalyzedApplicationCounter;
        private readonly IisServerTotalAppPoolCounter _totalAppPoolsCounter;
        private readonly IisServerTotalAppPoolWithAgentCounter _totalAppPoolWithAgentCounter;
        private readonly IisServerClr4ApplicationCounter _clr4ApplicationsCounter;
        private readonly IisServerClr4AppPoolCounter _clr4AppPoolsCounter;
        private readonly IisServerClr2ApplicationCounter _clr2ApplicationsCounter;
        private readonly IisServerClr2AppPoolCounter _clr2AppPoolsCounter;
        private readonly IisServerMaxApplicationsPerAppPoolCounter _maxApplicationsPerAppPoolCounter;
        private readonly IisServerMinApplicationsPerAppPoolCounter _minApplicationsPerAppPoolCounter;
        private readonly IisServerMedianApplicationsPerAppPoolCounter _medianApplicationsPerAppPoolCounter;


        /// <summary>
        /// Interval at which this job runs.
        /// </summary>
        public TimeSpan Interval => TimeSpan.FromMinutes(30);

        /// <summary>
        /// Name identifying this job.
        /// </summary>
        public string Name => "IisServerTelemetryCollectionJob";

        /// <summary>
        /// Limits the start-up wait in Process to at most one call, because it is cleared only when
        /// that wait runs.
        /// </summary>
        private bool _firstExecution = true;

        /// <summary>
        /// Only stores the dependencies; no counter is touched until Process runs.
        /// </summary>
        public IisServerTelemetryCollectionJob(ServiceManagerState serviceManagerState,
            IServiceData serviceData,
            IisServerTotalApplicationCounter totalApplicationsCounter,
            IisServerTotalAnalyzedApplicationCounter totalAnalyzedApplicationCounter,
            IisServerTotalAppPoolCounter totalAppPoolsCounter,
            IisServerTotalAppPoolWithAgentCounter totalAppPoolWithAgentCounter,
            IisServerClr4ApplicationCounter clr4ApplicationsCounter,
            IisServerClr4AppPoolCounter clr4AppPoolsCounter,
            IisServerClr2ApplicationCounter clr2ApplicationsCounter,
            IisServerClr2AppPoolCounter clr2AppPoolsCounter,
            IisServerMaxApplicationsPerAppPoolCounter maxApplicationsPerAppPoolCounter,
            IisServerMinApplicationsPerAppPoolCounter minApplicationsPerAppPoolCounter,
            IisServerMedianApplicationsPerAppPoolCounter medianApplicationsPerAppPoolCounter)
        {
            _serviceManagerState = serviceManagerState;
            _serviceData = serviceData;
            _totalApplicationsCounter = totalApplicationsCounter;
            _totalAnalyzedApplicationCounter = totalAnalyzedApplicationCounter;
            _totalAppPoolsCounter = totalAppPoolsCounter;
            _totalAppPoolWithAgentCounter = totalAppPoolWithAgentCounter;
            _clr4ApplicationsCounter = clr4ApplicationsCounter;
            _clr4AppPoolsCounter = clr4AppPoolsCounter;
            _clr2ApplicationsCounter = clr2ApplicationsCounter;
            _clr2AppPoolsCounter = clr2AppPoolsCounter;
            _maxApplicationsPerAppPoolCounter = maxApplicationsPerAppPoolCounter;
            _minApplicationsPerAppPoolCounter = minApplicationsPerAppPoolCounter;
            _medianApplicationsPerAppPoolCounter = medianApplicationsPerAppPoolCounter;
        }

        /// <summary>
        /// Given the current state of an IIS Server, query and report the appropriate IIS Metrics.
        /// The job reads the shared service data to get the list of app pools and applications.
        /// </summary>
        public async Task Process(CancellationToken cancellationToken, BackgroundJobContext jobContext)
        {
            // On a call made while the manager is not yet running, wait five minutes once so
            // start-up can finish before counting. Cancelling the token ends the wait by throwing
            // rather than returning.
            if (_firstExecution && _serviceManagerState.Status != ServiceManagerStatus.Running)
            {
                _firstExecution = false;
                await Task.Delay(TimeSpan.FromMinutes(5), cancellationToken);
            }

            // Status is checked again after any wait, so a manager that is still not running ends
            // up in the cancel branch.
            if (_serviceManagerState.Status != ServiceManagerStatus.Running ||
                !_serviceData.IsIISPresent || _serviceData.IISFullServer == null)
            {
                _totalApplicationsCounter.CancelCountReporting();
                _totalAnalyzedApplicationCounter.CancelCountReporting();
                _totalAppPoolsCounter.CancelCountReporting();
                _totalAppPoolWithAgentCounter.CancelCountReporting();
                _clr2AppPoolsCounter.CancelCountReporting();
                _clr2ApplicationsCounter.CancelCountReporting();
                _clr4AppPoolsCounter.CancelCountReporting();
                _clr4ApplicationsCounter.CancelCountReporting();
                _minApplicationsPerAppPoolCounter.CancelCountReporting();
                _maxApplicationsPerAppPoolCounter.CancelCountReporting();
                _medianApplicationsPerAppPoolCounter.CancelCountReporting();

                return;
            }

            // ToList makes each later query and index work on the same pool and application lists
            // for the rest of this run.
            var appPools = _serviceData.AppPools.Values.ToList();
            var apps = _serviceData.IISFullServer.Applications.ToList();

            // SERVER Applications
            _totalApplicationsCounter.SetCurrentCount(apps.Count);
            // Counts only applications whose IsAppAnalyzed flag is true, out of the same list used
            // for the total above.
            _totalAnalyzedApplicationCounter.SetCurrentCount(apps.Count(a => a.IsAppAnalyzed));

            // APPOOLS
            _totalAppPoolsCounter.SetCurrentCount(appPools.Count);

            // Matches by substring, so a version string such as "v2.0" counts here. Pools with a
            // null version, or one containing neither "2.0" nor "4.0", fall into neither CLR
            // group.
            var clr2AppPools = appPools.Where(a => a.CLRVersion != null && a.CLRVersion.Contains("2.0")).ToList();
            _clr2AppPoolsCounter.SetCurrentCount(clr2AppPools.Count);
            // Adds up AppCount over the matching pools, starting from 0, so no matching pools
            // reports 0 rather than skipping the counter.
            _clr2ApplicationsCounter.SetCurrentCount(clr2AppPools.Aggregate(0, (i, pool) => i + pool.AppCount));

            var clr4AppPools = appPools.Where(a => a.CLRVersion != null && a.CLRVersion.Contains("4.0")).ToList();
            _clr4AppPoolsCounter.SetCurrentCount(clr4AppPools.Count);
            _clr4ApplicationsCounter.SetCurrentCount(clr4AppPools.Aggregate(0, (i, pool) => i + pool.AppCount));

            // Compute number of agent attached in AppPools.
            var attachedAppPools = appPools.Where(a => a.Status == RemoteServices.DataContracts.AppPoolStatus.ProfilerAttached).ToList();
            // Only pools whose status is ProfilerAttached count; every other status is left out.
            _totalAppPoolWithAgentCounter.SetCurrentCount(attachedAppPools.Count);

            // Max, Min, Median Applications per AppPool.
            appPools = appPools.OrderBy(a => a.AppCount).ToList();
            // Indexing the sorted list would throw on an empty list, so the per-pool statistics
            // are reported only when at least one pool exists.
            if (appPools.Count > 0)
            {
                _minApplicationsPerAppPoolCounter.SetCurrentCount(appPools[0].AppCount);
                _maxApplicationsPerAppPoolCounter.SetCurrentCount(appPools[appPools.Count - 1].AppCount);
                // For an even count this picks the lower of the two middle values rather than
                // their average. For example, 4 pools gives ceil(2.0)=2, so index 1. For 5 pools,
                // ceil(2.5)=3 gives index 2, the true middle.
                var medianIndex = (int)Math.Ceiling(appPools.Count / 2.0);
                _medianApplicationsPerAppPoolCounter.SetCurrentCount(appPools[medianIndex - 1].AppCount);
            }
            else
            {
                // Only these three counters are cancelled here; the total counters above were
                // already set to 0 for the empty list.
                _minApplicationsPerAppPoolCounter.CancelCountReporting();
                _maxApplicationsPerAppPoolCounter.CancelCountReporting();
                _medianApplicationsPerAppPoolCounter.CancelCountReporting();
            }
        }
    }
}
