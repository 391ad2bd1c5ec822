/*
 * Builds the workers when constructed: one per processing server, or one per instance for a
 * multiplexing server. It then starts them all once on a shared cancellation token, and later
 * cancels and waits for them. StartProcessing may run only once, and Shutdown is meant to follow
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Logs;
using Telrario.Common.Wrappers;
using NLog;

namespace Telrario.Common.Processing
{
    public class ProcessingServerManager : IProcessingServerManager
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("ProcessingServerManager");
        /// <summary>
        /// One source shared by every worker, so a single Cancel in Shutdown signals them all
        /// together.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly IReadOnlyCollection<IProcessingServerWorker> _workers;
        private bool _started;
        
        public ProcessingServerManager(IEnumerable<IProcessingServer> servers, ITaskWrap taskWrap)
        {
            // ToList runs the lazy iterator once, so start and shutdown act on the same worker
            // objects rather than fresh ones from a new enumeration.
            _workers = CreateWorkers(servers, taskWrap).ToList();
        }

        public void StartProcessing()
        {
            // A second call fails before any worker is started again.
            if (_started)
            {
                throw new Exception("The processing host manager has already started processing, and cannot be started again.");
            }

            _started = true;
            Logger.Debug(() => $"Starting '{_workers.Count}' processing servers.");
            var seen = new HashSet<string>();
            foreach (var worker in _workers)
            {
                var instanceId = worker.InstanceId;
                // A repeated ID only logs a warning, and that worker is still started; two servers
                // with null names both end up as "".
                if (seen.Contains(instanceId))
                {
                    Logger.Warn($"A worker with an ID of '{instanceId}' has already been started.");
                }

                worker.StartProcessing(_cancellationTokenSource.Token);
                seen.Add(instanceId);
            }
        }

        public void Shutdown()
        {
            _cancellationTokenSource.Cancel();

            Logger.Debug("Signaled all processing servers to cancel execution. Waiting 2 seconds for all servers to exit.");
            // The timeout is in milliseconds; WaitAll returns false if any task is still
            // unfinished after it.
            var success = Task.WaitAll(_workers.Select(x => x.WaitForCompletion()).ToArray(), 2000);

            Logger.Debug(() =>
                success == false
                    ? "A timeout occurred while waiting for all servers to shutdown."
                    : "All servers successfully shutdown.");

            // Checked after the wait, so this logs the workers still active when waiting ended.
            foreach (var worker in _workers.Where(x => x.IsActive))
            {
                Logger.Debug(() => $"Worker '{worker.InstanceId}' did not response to cancel signal.");
            }
        }

        private static IEnumerable<IProcessingServerWorker> CreateWorkers(
            IEnumerable<IProcessingServer> processingServers, ITaskWrap taskWrap)
        {
            foreach (var processingServer in processingServers)
            {
                if (processingServer is IMultiplexingProcessingServer multiplexingProcessingServer)
                {
                    // A server named "Mail" with Instances 3 yields "Mail[0]", "Mail[1]" and
                    // "Mail[2]"; zero or fewer instances yields no worker.
                    for (var i = 0; i < multiplexingProcessingServer.Instances; i++)
                    {
                        var name = $"{processingServer.Name}[{i}]";
                        yield return new ProcessingServerWorker(name, processingServer, taskWrap);
                    }
                }
                else
                {
                    var name = processingServer.Name ?? "";
                    yield return new ProcessingServerWorker(name, processingServer, taskWrap);
                }
            }
        }
    }
}
