/*
 * Runs a processing server repeatedly on a long-running background task until cancellation,
 * IsProcessing turning false, or the shared context asking for shutdown. Each pass calls Process;
 * a normal return without shutdown waits one minute, while consecutive failures back off
 * exponentially and a fifth consecutive failure requests shutdown. StartProcessing may be called
 * once, after which WaitForCompletion awaits the loop, and the server is disposed when the loop
 * ends if it is IDisposable.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using NLog.LayoutRenderers;
using Telrario.Common.Api.DataContracts;
using Telrario.Common.Api;
using Telrario.Common.Api.DataContracts.Protect;
using Telrario.Common.Logs;
using Telrario.Common.Wrappers;
using NLog;

namespace Telrario.Common.Processing
{
	public class ProcessingServerWorker : IProcessingServerWorker
	{
		private readonly IProcessingServer _processingServer;

		private readonly ITaskWrap _taskWrap;

		private readonly ILogger _logger;

		/// <summary>
		/// Starts as a completed task so IsActive is false and WaitForCompletion returns at once
		/// before StartProcessing is called.
		/// </summary>
		private Task _task = Task.CompletedTask;

		private const int MaxErrors = 5;

		public string InstanceId { get; }

		public bool IsProcessing { get; private set; }

		public bool IsActive => !_task.IsCompleted;

		public int ErrorStreak { get; private set; }

		public ProcessingServerWorker(string instanceId, IProcessingServer processingServer, ITaskWrap taskWrap)
		{
			InstanceId = instanceId;
			_processingServer = processingServer;
			_taskWrap = taskWrap;
			_logger = NLogManager.CreateLogger("Worker:" + InstanceId);
		}

		public void StartProcessing(CancellationToken cancellationToken)
		{
			if (IsProcessing)
			{
				throw new Exception("The background job host has already started, and cannot start again.");
			}

			IsProcessing = true;
			// Unwrap makes _task track the whole async loop rather than only the outer task that
			// starts it, so IsActive and WaitForCompletion follow the loop's real end.
			_task = Task.Factory.StartNew(() => ProcessingLoop(cancellationToken), cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
			_logger.Debug(() => $"Processing server has started with Task '{_task.Id}'.");
		}

		public async Task WaitForCompletion()
		{
			try
			{
				// Exceptions from the loop are logged here and not rethrown, so callers awaiting
				// shutdown never see them.
				await _task.ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				_logger.Warn(ex, "An exception occurred during shutdown of the processing server.");
			}
		}

		private async Task ProcessingLoop(CancellationToken cancellationToken)
		{
			using (LoggingContext.CreateCorrelationScope())
			{
				// One context is shared across all passes, so a shutdown requested inside Process
				// or by the error limit ends this loop.
				var context = new ProcessingServerContext(InstanceId);
				try
				{
					while (!cancellationToken.IsCancellationRequested && IsProcessing && !context.ProcessingServerShutdownRequested)
					{
						await ExecuteWork(cancellationToken, context).ConfigureAwait(false);
					}
				}
				catch (TaskCanceledException ex)
				{
					_logger.Trace(ex, "Processing server has been cancelled.");
				}

				(_processingServer as IDisposable)?.Dispose();

				_logger.Debug("Processing server has been shutdown.");
			}
		}

		private async Task ExecuteWork(CancellationToken cancellationToken, ProcessingServerContext context)
		{
			_logger.Debug("Starting execution of work.");

			try
			{
				await _processingServer.Process(cancellationToken, context).ConfigureAwait(false);

				// Any normal return resets the failure count, so the backoff below only follows
				// consecutive failures.
				ErrorStreak = 0;

				if (context.ProcessingServerShutdownRequested == false && cancellationToken.IsCancellationRequested == false)
				{
					_logger.Warn(() => "The processing server exited unexpectedly, delaying for 1 minute until the next execution attempt.");
					await _taskWrap.Delay(TimeSpan.FromMinutes(1), cancellationToken).ConfigureAwait(false);
				}
			}
			catch (Exception e)
			{
				// Failures seen after cancellation is requested are not counted toward the streak.
				if (cancellationToken.IsCancellationRequested == false)
				{
					ErrorStreak++;
					_logger.Warn(e, () => $"Handled exception during job processing, the current failure streak is {ErrorStreak}.");

					// The first failure retries at once; streaks of 2, 3 and 4 wait 4, 8 and 16
					// minutes, and a streak of MaxErrors (5) requests shutdown instead.
					if (ErrorStreak > 1)
					{
						if (ErrorStreak < MaxErrors)
						{
							// Throttle our failure loop to prevent log spamming.
							// Each loop will take 2^ErrorStreak minutes to complete (2^3 = 8 minutes).
							var nextDelayIntervalMinutes = Math.Pow(2, ErrorStreak);
							_logger.Warn(() => $"Throttling processing server execution, next try will occur in {nextDelayIntervalMinutes} minutes.");
							await _taskWrap.Delay(TimeSpan.FromMinutes(nextDelayIntervalMinutes), cancellationToken).ConfigureAwait(false);
						}
						else
						{
							_logger.Error($"Processing server has encountered {ErrorStreak} consecutive errors and will be shutdown.");
							context.ShutdownProcessingServer();
						}
					}
				}
			}
		}

		public override string ToString()
		{
			return InstanceId;
		}
	}
}
