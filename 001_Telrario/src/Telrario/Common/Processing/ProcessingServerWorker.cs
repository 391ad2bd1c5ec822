using Telrario.Common.Logs;
using Telrario.Common.Wrappers;
using NLog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Processing
{
    /// <summary>
    /// Default implementation of the server job host, which controls starting and stopping a <see cref="IProcessingServer"/>
    /// that is responsible for handling processing of agent related asynchronous jobs.
    /// </summary>
    public class ProcessingServerWorker : IProcessingServerWorker
    {
        private readonly IProcessingServer _processingServer;
        private readonly ITaskWrap _taskWrap;
        private readonly ILogger _logger;
        private const int MaxErrors = 5;

        public string InstanceId { get; }

        /// <summary>
        /// Signals the job host is currently active and running the processing server.
        /// </summary>
        public bool IsProcessing { get; private set; }

        /// <summary>
        /// Signals the processing server has not wrapped up yet.
        /// </summary>
        public bool IsActive => !_task.IsCompleted;

        /// <summary>
        /// Gets the number of errors in a row since the last successful processing attempt.
        /// </summary>
        public int ErrorStreak { get; private set; }

        // need an initial task
        private Task _task = Task.CompletedTask;

        /// <summary>
        /// Creates a new job host backed by the specified processing server and task wrapper.
        /// </summary>
        /// <param name="instanceId">The identifier of this worker instance.</param>
        /// <param name="processingServer">The server that performs the heavy lifting related to job processing.</param>
        /// <param name="taskWrap">A task wrapper to determine the effect of exceptions during delays and job processing.</param>
        public ProcessingServerWorker(string instanceId, IProcessingServer processingServer, ITaskWrap taskWrap)
        {
            InstanceId = instanceId;
            _processingServer = processingServer;
            _taskWrap = taskWrap;
            _logger = NLogManager.CreateLogger("Worker:" + InstanceId);
        }

        /// <summary>
        /// Kicks off execution of a processing server that runs on a long running task.
        /// </summary>
        public void StartProcessing(CancellationToken cancellationToken)
        {
            // A worker can start only once. IsProcessing is never reset, so a second call throws
            // even after the loop has ended.
            if (IsProcessing)
            {
                throw new Exception("The background job host has already started, and cannot start again.");
            }

            // set the processing flag to signal we are active
            IsProcessing = true;

            // start the processing pipeline
            _task = Task.Factory.StartNew(() => ProcessingLoop(cancellationToken), cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
            _logger.Debug(() => $"Processing server has started with Task '{_task.Id}'.");
        }

        /// <summary>
        /// Waits for processing to complete.
        /// </summary>
        /// <returns></returns>
        public async Task WaitForCompletion()
        {
            try
            {
                // A fault or cancellation of the loop is logged rather than rethrown, so callers
                // awaiting shutdown never see an exception.
                await _task;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "An exception occurred during shutdown of the processing server.");
            }
        }

        /// <summary>
        /// Driving task for the job host that performs a processing attempt and evaluates the result.
        /// </summary>
        /// <param name="cancellationToken"></param>
        private async Task ProcessingLoop(CancellationToken cancellationToken)
        {
            using (LoggingContext.CreateCorrelationScope())
            {

                var context = new ProcessingServerContext(InstanceId);
                try
                {
                    // Loop until the cancellation token is triggered or an unexpected shutdown occurred
                    while (!cancellationToken.IsCancellationRequested && IsProcessing && !context.ProcessingServerShutdownRequested)
                    {
                        await ExecuteWork(cancellationToken, context);
                    }
                }
                catch (TaskCanceledException ex)
                {
                    _logger.Trace(ex, "Processing server has been cancelled.");
                }

                // The processing server is disposed here, on the loop's own task, after the loop
                // ends for any reason. It is disposed only if it implements IDisposable.
                (_processingServer as IDisposable)?.Dispose();


                _logger.Debug("Processing server has been shutdown.");
            }
        }

        /// <summary>
        /// Attempts to execute the next piece of work from the processing server, inspects errors and throttles execution if needed.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task ExecuteWork(CancellationToken cancellationToken, ProcessingServerContext context)
        {
            // Track if we had an error.
            var error = false;
            try
            {
                _logger.Debug("Starting execution of work.");

                // Use the processing server to try and execute the next available bit of work.
                await _processingServer.Process(cancellationToken, context);
                // A process call that returns normally resets the streak, so only back-to-back
                // failures count toward the shutdown limit.
                ErrorStreak = 0;

                // If the processing server returned without a shutdown request, we should pause for 1 minute before
                // attempting processing again.
                if (!context.ProcessingServerShutdownRequested && !cancellationToken.IsCancellationRequested)
                {
                    _logger.Warn(() => "The processing server exited unexpectedly, delaying for 1 minute until the next execution attempt.");
                    // A return without a shutdown request or cancellation counts as an unexpected
                    // exit. It is not counted as an error, but it pauses a minute so a server that
                    // keeps returning cannot spin the loop.
                    await _taskWrap.Delay(TimeSpan.FromMinutes(1), cancellationToken);
                }
            }
            catch (Exception ex)
            {
                // Record the error if we did not cancellation the work.
                if (!(cancellationToken.IsCancellationRequested))
                {
                    error = true;
                    ErrorStreak++;

                    // Log the error.
                    _logger.Warn(ex, () => $"Handled exception during job processing, the current failure streak is {ErrorStreak}.");

                    // Apply throttling based on exponential back off up to a maximum of MaxErrors before
                    // shutting down the entire job server.
                    if (ErrorStreak > 1 && ErrorStreak < MaxErrors)
                    {
                        // Back-off only applies to the second through fourth consecutive failures:
                        // streak 2 waits 4 minutes, 3 waits 8, 4 waits 16. The first failure
                        // retries at once, and the fifth skips the delay because the shutdown
                        // check below ends the loop.
                        var nextDelayIntervalMinutes = Math.Pow(2, ErrorStreak);

                        _logger.Warn(() => $"Throttling processing server execution, next try will occur in {nextDelayIntervalMinutes} minutes.");

                        await _taskWrap.Delay(TimeSpan.FromMinutes(nextDelayIntervalMinutes), cancellationToken);
                    }
                }

            }

            // Shutdown processing on critical errors.
            if (error && ErrorStreak >= MaxErrors)
            {
                _logger.Error($"Processing server has encountered {ErrorStreak} consecutive errors and will be shutdown.");
                context.ShutdownProcessingServer();
            }
        }

        public override string ToString()
        {
            return InstanceId;
        }
    }
}
