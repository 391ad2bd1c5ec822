using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Logs;
using Telrario.Common.Model;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using Telrario.TeamServer.Clients.TeamServer;
using Telrario.TeamServer.Services.Commands;
using Telrario.TeamServer.Utilities;
using MediatR;
using NLog;

namespace Telrario.TeamServer.Services
{
	public class TeamServerService : ITeamServerService, IDisposable, IPausableTeamServerClient
	{
		private static readonly ILogger CommunicationLogger = NLogManager.CreateLogger("WellKnown.Communication");
		private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(TeamServerService));

		private const int TooManyRequestsStatusCode = 429;
		private const int MaxAttempts = 5;
		private const int MaxQueuedItems = 3000;

		private static readonly TimeSpan DefaultRetryAfterDelay = TimeSpan.FromSeconds(10);
		private static readonly TimeSpan AuthErrorDelay = TimeSpan.FromMinutes(15);
		private static readonly TimeSpan MaxRetryAfterDelay = TimeSpan.FromHours(6);

		private readonly ConcurrentQueue<QueuedCommand> _commandQueue = new ConcurrentQueue<QueuedCommand>();

		private readonly ITeamServerClientFactory _clientFactory;
		private readonly ITeamServerClientCache _clientCache;
		private readonly IMediator _commandMediator;
		private readonly IPausableTeamServerClientNotifier _pausableClientNotifier;
		private readonly IAppArchivedHandler _appArchivedHandler;
		private readonly IClockWrap _clock;
		private readonly ITeamServerCompressionConfigurator _teamServerCompressionConfigurator;

		/// <summary>
		/// A wait time of MinValue always allows; MaxValue blocks until a client update resets it.
		/// </summary>
		public bool CanAcceptCommands => _acceptRequestsWaitUntil < _clock.UtcNow();
		public bool CanDequeueCommands => _sendRequestsWaitUntil < _clock.UtcNow();

		private DateTimeOffset _acceptRequestsWaitUntil;
		private DateTimeOffset _sendRequestsWaitUntil;

		private bool _isDisposed;

		public TeamServerService(
			ITeamServerClientFactory clientFactory,
			ITeamServerClientCache clientCache,
			IMediator commandMediator,
			IPausableTeamServerClientNotifier pausableClientNotifier,
			IAppArchivedHandler appArchivedHandler,
			IClockWrap clock,
			ITeamServerCompressionConfigurator teamServerCompressionConfigurator)
		{
			_clientFactory = clientFactory;
			_clientFactory.TeamServerClientUpdated += ClientFactoryOnTeamServerClientUpdated;

			_clientCache = clientCache;
			_commandMediator = commandMediator;
			_pausableClientNotifier = pausableClientNotifier;
			_appArchivedHandler = appArchivedHandler;
			_clock = clock;
			_teamServerCompressionConfigurator = teamServerCompressionConfigurator;

			// Register ourselves so as to be included in available commands to pause
			_pausableClientNotifier.AddClient(this);
		}

		/// <summary>
		/// Start multiple tasks that will concurrently dequeue commands and send them off
		/// to our destination.
		/// This will allow us to send multiple requests at the same time.
		/// </summary>
		public async Task Start(CancellationToken cancellationToken)
		{
			var tasks = new List<Task>();
			// Example: 8 processors start 32 workers sharing one queue.
			var threadCount = Environment.ProcessorCount * 4;

			for (var i = 0; i < threadCount; ++i)
			{
				// The outer await only unwraps the StartNew task; the inner Task returned by
				// ProcessCommandQueueAsync is what gets added, so WhenAll waits for the worker
				// loops themselves, which end only by cancellation.
				var task = await Task.Factory.StartNew(() => ProcessCommandQueueAsync(cancellationToken), TaskCreationOptions.LongRunning);
				tasks.Add(task);
			}

			await Task.WhenAll(tasks);
		}

		private void ClientFactoryOnTeamServerClientUpdated(object sender, EventArgs e)
		{
			// Client may have been updated, reset the communication delay
			_acceptRequestsWaitUntil = DateTimeOffset.MinValue;
		}

		public void EnqueueCommand(IRequest<ITeamServerCommandResult> command)
		{
			// Commands offered while paused are discarded, not deferred.
			if (!CanAcceptCommands)
			{
				return;
			}

			// Drop any requests if the app is archived
			if (_appArchivedHandler.IsArchived)
			{
				Logger.Debug(() => "A command was dropped because the application's has been archived.");
				return;
			}

			// The count is read without a lock, so concurrent callers can push the queue slightly
			// past the limit.
			if (_commandQueue.Count >= MaxQueuedItems)
			{
				Logger.Warn($"A command was dropped to protect the client application. " +
				            $"The command queue contains {MaxQueuedItems} messages. " +
				            $"This may suggest Telrario is having trouble keeping up.");

				return;
			}

			var queuedCommand = new QueuedCommand(command, _appArchivedHandler);
			_commandQueue.Enqueue(queuedCommand);
		}

		private async Task ProcessCommandQueueAsync(CancellationToken cancellationToken)
		{
			while (true)
			{
				cancellationToken.ThrowIfCancellationRequested();

				// Nothing is taken while a 429 reply or an auth error pauses sending.
				if (CanDequeueCommands && _commandQueue.TryDequeue(out var command))
				{
					try
					{
						await ProcessCommandAsync(command);
					}
					catch (Exception e)
					{
						// A failed call (e.g. the server is unreachable) drops its command, not the worker.
						Logger.Error(e, "A request to Telrario failed and will not be re-queued.");
					}
				}
				else
				{
					// Timeouts in <= 15ms tend to result in more CPU usage.
					await Task.Delay(150, cancellationToken);
				}
			}
		}

		private async Task ProcessCommandAsync(QueuedCommand command)
		{
			var response = await _commandMediator.Send(command.Command).ConfigureAwait(false);

			if (!response.IsSuccessStatusCode)
			{
				if (response.StatusCode == (HttpStatusCode)TooManyRequestsStatusCode)
				{
					// A 429 without a Retry-After value falls back to the 10 second default.
					var retryDelay = response.RetryAfterHeaderValue ?? DefaultRetryAfterDelay;

					// Only a 429 reply sets this send pause; an auth failure sets it through
					// PauseCommunication.
					_sendRequestsWaitUntil = _clock.UtcNow().Add(retryDelay);
					Logger.Debug(() => $"{nameof(TeamServerService)} received a {TooManyRequestsStatusCode} response. " +
					                   $"Pausing for {retryDelay.TotalSeconds} seconds.");
				}
				else if (response.StatusCode == HttpStatusCode.NotFound)
				{
					// If we have an archived app, stop accepting new commands
					_acceptRequestsWaitUntil = DateTimeOffset.MaxValue;
					// Commands already in flight on other workers are not affected and may still
					// re-queue themselves after this clear.
					_commandQueue.ClearByDequeuing();
				}
				else
				{
					if (HttpResponseHelper.IsAuthenticationError(response.StatusCode))
					{
						var error = GetShortErrorMessage(response);
						Logger.Error("Authentication error with Telrario." +
						                     $" Further communication will be disabled for {AuthErrorDelay.TotalMinutes} minutes. " +
						                     $"{error}");

						// Pausing here also blocks dequeuing for 15 minutes, while re-queued
						// commands from this attempt survive the clear below.
						PauseCommunication(response.StatusCode, error);

						// Demand all clients take a break
						_pausableClientNotifier.PauseClients(this, response.StatusCode, error);
					}
					else if (response.StatusCode == HttpStatusCode.Conflict)
					{
						Logger.Debug(() => "Received an archive error response (409). No further retries will be attempted.");
						return;
					}
					else
					{
						Logger.Error(GetShortErrorMessage(response));
					}
				}

				// Conflict returned earlier, so archive errors are never retried; a NotFound still
				// re-queues the failing command after the queue was cleared, even though new
				// commands are refused.
				command.Attempts++;

				// Err on the side of allowing the request to keep trying
				if (command.Attempts < MaxAttempts)
				{
					// Quietly re-queue it, we've logged about the error already.
					_commandQueue.Enqueue(command);
				}
				else
				{
					Logger.Error($"A request was attempted {command.Attempts} times without success, this request will not be re-queued.");
				}
			}
		}

		/// <summary>
		/// Called for this service's own auth failures and by the notifier when another client
		/// demands a pause.
		/// </summary>
		public void PauseCommunication(HttpStatusCode responseCode, string errorMessage)
		{
			// Pause some-time to avoid sending even more authentication attempts
			_acceptRequestsWaitUntil = _clock.UtcNow().Add(AuthErrorDelay);
			_sendRequestsWaitUntil = _clock.UtcNow().Add(AuthErrorDelay);

			// Drop the existing messages
			_commandQueue.ClearByDequeuing();
		}

		/// <inheritdoc />
		public void Dispose()
		{
			// Guard keeps a second Dispose from unsubscribing twice.
			if (!_isDisposed)
			{
				_clientFactory.TeamServerClientUpdated -= ClientFactoryOnTeamServerClientUpdated;
				_isDisposed = true;
			}
		}

		/// <summary>
		/// Turns an absolute Retry-After date into a delay, e.g. a date 30 seconds ahead gives 30
		/// seconds; past dates or ones over 6 hours give 10 seconds.
		/// </summary>
		public TimeSpan GetDelay(DateTimeOffset retryAfterDate)
		{
			var retryDelay = retryAfterDate - _clock.UtcNow();

			// If we don't have a reasonable delta, set a sane default.
			if (retryDelay < TimeSpan.Zero ||
				retryDelay > MaxRetryAfterDelay)
			{
				retryDelay = DefaultRetryAfterDelay;
			}

			return retryDelay;
		}

		/// <summary>
		/// Get a short error message to log.
		/// </summary>
		private static string GetShortErrorMessage(ITeamServerCommandResult result)
		{
			return $"Error communicating with Telrario for request URL: '{result.RequestUri}'. " +
			       $"[code: {(int) result.StatusCode} {result.StatusCode}]";
		}

		/// <summary>
		/// Attempts is mutated only by the worker holding the command, since a dequeued item
		/// belongs to one worker at a time.
		/// </summary>
		public class QueuedCommand
		{
			public IRequest<ITeamServerCommandResult> Command { get; }
			public int Attempts { get; set; }
			public IAppArchivedHandler AppArchivedHandler { get; }

			public QueuedCommand(IRequest<ITeamServerCommandResult> command, IAppArchivedHandler appArchivedHandler)
			{
				Command = command;
				AppArchivedHandler = appArchivedHandler;
			}
		}
	}
}
