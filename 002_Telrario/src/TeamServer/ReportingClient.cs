using Telrario.Common;
using Telrario.Common.SensorsMessages;
using Telrario.Common.Utilities;
using Telrario.TeamServer.Http;
using Telrario.TeamServer.Logs;
using Telrario.TeamServer.Requests;
using Telrario.TeamServer.ResponseProcessor;
using Telrario.TeamServer.Utilities;
using NLog;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Configurations;

namespace Telrario.TeamServer
{
    /// <summary>
    /// Handles the sending of the multiple separate reporting requests to TeamServer
    /// These requests generally happen often Libraries, Messages, Findings(traces), and likely more
    /// </summary>
    public class ReportingClient : IDisposable, IReportingClient, IPausableTeamServerClient
    {
        // IMPORTANT NOTE ON USERS OF THIS CLIENT:
        //
        // This client may start out disabled -- generally because the agent's initial call to TeamServer (AppUpdate)
        // returned a "do not analyze" indication. That can be the case when the app was set not to be analyzed,
        // or when the agent uses an agent-token with a license specific to a different assessment environment (e.g. dev-only token on a prod app)
        //
        // Thus, there is a chance that users of this class will create objects that will not communicate with
        // TeamServer.  Continuing to use a client with 'Status == DoNotAnalyze' will not cause problems, but will just be inert.
        //

        private static readonly NLog.ILogger Logger = Common.Logs.NLogManager.CreateLogger("ReportingClient");
        /// <summary>
        /// Upper bound on requests in one preflight call.
        /// </summary>
        private const int MaxPreflightSize = 1000;      // This should not be greater than 1000 (ever), due to TeamServer having an "in" limit in queries! DONT CHANGE THIS
        private const int MaxAttempts = 5;              // This is currently only used for Preflight Attempts, and can't be configured on startup.
        private static readonly TeamServerResponse FailureResponse = new TeamServerResponse();
        private static readonly TimeSpan AuthErrorDelay = TimeSpan.FromMinutes(15);

        private bool _connected = false;
        private readonly ITeamServerConnectionStatus _connectionStatus;
        private IHttpClientWrap _httpClient;
        private readonly IClientLogger _log;
        private readonly IPausableTeamServerClientNotifier _pausableClientNotifier;
        private IPeriodicTimerEventScheduler _queueScheduler;
        private readonly IAppCreateResponseProcessor _appCreateResponseProcessor;

        private readonly IConfiguration _configuration;

        private DateTime _acceptRequestsWaitUntil;

        private bool _disposed;

        private ConcurrentQueue<QueuedItem<TeamServerBaseRequest>> _preflightQueue = new ConcurrentQueue<QueuedItem<TeamServerBaseRequest>>();

        public ReportingClient(IHttpClientWrap httpClient, IPeriodicTimerEventScheduler queueScheduler,
                ITeamServerConnectionStatus connectionStatus, IClientLogger log, IPausableTeamServerClientNotifier pausableClientNotifier,
                IAppCreateResponseProcessor appCreateResponseProcessor, IConfiguration configuration)
        {
            _httpClient = httpClient;

            _connectionStatus = connectionStatus;
            _queueScheduler = queueScheduler;
            _queueScheduler.ScheduledEvent += SendQueuedRequests;
            _log = log;

            _pausableClientNotifier = pausableClientNotifier;
            _pausableClientNotifier.AddClient(this);

            _appCreateResponseProcessor = appCreateResponseProcessor;
            _configuration = configuration;

            // An invalid HTTP client never starts the scheduler and pauses requests until
            // DateTime.MaxValue, making the client permanently inert.
            if (httpClient.IsValid())
            {
                // MaxPreflightSize is passed to the scheduler as well as used for batching.
                _queueScheduler.Start(MaxPreflightSize);
            }
            else
            {
                _acceptRequestsWaitUntil = DateTime.MaxValue;
            }
        }

        public int GetQueuedCount()
        {
            return _preflightQueue.Count;
        }

        /// <summary>
        /// Send a synchronous request, queueing the request if needed
        /// </summary>
        public TeamServerResponse Send(TeamServerBaseRequest request)
        {
            if (ShouldRequestBeIgnored(request))
            {
                return FailureResponse;
            }

            if (request.RequiresPreflight)
            {
                _preflightQueue.Enqueue(new QueuedItem<TeamServerBaseRequest>(request));
                // Queued requests return null instead of a response, so callers must handle null
                // separately from FailureResponse.
                return null;
            }

            return SendRequest(request);
        }

        /// <summary>
        /// Send an asynchronous request, queueing the request if needed
        /// (passes a 'CancellationToken.None' as the 'connectionCancellationToken' to the overloaded method)
        /// </summary>
        public Task<TeamServerResponse> SendAsync(TeamServerBaseRequest request)
        {
            return SendAsync(request, CancellationToken.None);
        }

        /// <summary>
        /// Send an asynchronous request, queueing the request if needed
        /// </summary>
        public async Task<TeamServerResponse> SendAsync(TeamServerBaseRequest request, CancellationToken connectionCancellationToken)
        {
            if (ShouldRequestBeIgnored(request))
            {
                return FailureResponse;
            }

            if (request.RequiresPreflight)
            {
                _preflightQueue.Enqueue(new QueuedItem<TeamServerBaseRequest>(request));
                return null;
            }

            return await SendRequestAsync(request, connectionCancellationToken);
        }

        /// <summary>
        /// Set the client to pause communication until a given time. We chose this instead of a delay mechanism because
        /// it works for both asynchronous and synchronous requests.
        /// </summary>
        /// <param name="responseCode">The response code that will be logged</param>
        /// <param name="errorMessage">The errorMessage that will be logged</param>
        public void PauseCommunication(HttpStatusCode responseCode, string errorMessage)
        {
            // Set before the lock and the queue clear, so requests arriving meanwhile are already
            // refused by ShouldRequestBeIgnored and SendRequest.
            _acceptRequestsWaitUntil = DateTime.UtcNow.Add(AuthErrorDelay);
            var shouldLockBeTaken = false;

            try
            {
                // Checked once without the lock to skip locking in the common already-disconnected
                // case, then again under the lock so TeamServerDisconnected fires only once across
                // racing threads.
                if(_connected)
                {
                    Monitor.Enter(_connectionStatus, ref shouldLockBeTaken);

                    if (_connected)
                    {
                        _connected = false;
                        _connectionStatus?.TeamServerDisconnected(errorMessage, (int)responseCode);
                    }
                }

            }
            finally
            {
                if(shouldLockBeTaken)
                {
                    Monitor.Exit(_connectionStatus);
                }
            }

            // Queued preflight items are discarded rather than kept for after the pause; they are
            // not retried.
            _preflightQueue.ClearByDequeuing();
        }

        private bool ShouldRequestBeIgnored(TeamServerBaseRequest request)
        {
            // While paused every request, including AppCreate, is dropped before any application
            // status is looked at.
            if (DateTime.UtcNow < _acceptRequestsWaitUntil)
            {
                return true;
            }
            if (request.Application != null)
            {
                // An AppCreate for an app marked DoNotAnalyze must still go out, since its
                // response can change the status; any other request for an app not
                // ShouldBeAnalyzed is dropped.
                if (request is AppCreateRequest)
                {
                    if (request.Application.Status == ApplicationStatus.DoNotAnalyze)
                    {
                        return false;
                    }
                }
                if (request.Application.Status != ApplicationStatus.ShouldBeAnalyzed)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Process the preflight queue by sending the split up request 
        /// to TS. XREFS with handler, defined above.
        ///
        /// In best efforts to always conform to a 'run to completion' model, this method has a try/catch
        /// that will not allow an exception to escape to the Task Scheduler.  Otherwise, it is likely the 
        /// the ReportingTask would hang/disappear, and this would be a significant outage.
        /// </summary>
        private void SendQueuedRequests(object sender, EventArgs e)
        {
            TeamServerResponse response = null;
            if (_preflightQueue.IsEmpty)
            {
                return;
            }

            // Must remove all preflight request so not to cause any concurrency issues with out bound sending of multiple requests.
            List<QueuedItem<TeamServerBaseRequest>> requestsToSend = new List<QueuedItem<TeamServerBaseRequest>>();
            while (_preflightQueue.TryDequeue(out var requestQueueItem))
            {
                requestsToSend.Add(requestQueueItem);
            }

            try
            {
                // Batches of at most MaxPreflightSize; with 2500 queued items this makes
                // preflights of 1000, 1000 and 500, each answered by indexes into its own batch.
                foreach (var requestsBatch in EnsureTracesAreUnique(requestsToSend.Select(x => x.Item)).Batch(MaxPreflightSize))
                {
                    var batchList = requestsBatch.ToList();

                    response = SendRequest(new PreflightRequest(batchList));

                    // A failed preflight drops its batch without re-queueing; only an exception
                    // reaches the retry path below.
                    if (response.Status == ResponseStatus.Success)
                    {
                        SendDesiredRequests(batchList, response.ResponseBody);
                    }
                }
            }
            catch (Exception ex)
            {
                // Retries are skipped while communication is paused, so an auth error mid-run
                // drops the drained items instead of refilling the queue that PauseCommunication
                // just cleared.
                if (DateTime.UtcNow > _acceptRequestsWaitUntil)
                {
                    Logger.Warn(ex,
                        "An error occurred when processing the preflight queue. This error was handled, all requests will be re-queued and attempted again. ");

                    // Every drained item is re-queued, including ones in batches already sent
                    // before the exception, so those may be sent again.
                    foreach (var requestAttempt in requestsToSend)
                    {
                        requestAttempt.Attempts++;
                        // Attempts is incremented first, so an item gets at most MaxAttempts
                        // retries after its first try, six sends in all.
                        if (requestAttempt.Attempts <= MaxAttempts)
                        {
                            _preflightQueue.Enqueue(requestAttempt);
                        }
                        else
                        {
                            Logger.Error(
                                $"A request was attempted {requestAttempt.Attempts} times without success, this request will not be re-queued.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accuracy of PreflightAPI can be affected by when the posting server adds .  Since DataHash includes timestamp-related data (in the hash of the TraceEvents),
        /// the hashes of otherwise-identical traces can and do differ.  To prevent that "mismatch", we only report one of each at time of preflight, and if we don't
        /// preflight-send one, we attempt (back on the outbound pipeline) to send one of that individual trace.  
        /// </summary>
        private IEnumerable<TeamServerBaseRequest> EnsureTracesAreUnique(IEnumerable<TeamServerBaseRequest> requestsToSend)
        {
            var cache = new HashSet<long>();
            foreach (var requestContext in requestsToSend)
            {
                long hash = requestContext.GetDataHash();
                // A zero hash is treated as invalid and the request is dropped, since it cannot be
                // matched against the server.
                if (hash == 0)//should never happen
                {
                    if (requestContext is TraceRequest traceRequest)
                    {
                        Logger.Error(
                            $"Request in preflight queue had hash with value of 0. Discarding trace request for rule:{traceRequest.RuleId} for app:'{traceRequest.Application.AppName}'");
                    }
                    else
                    {
                        Logger.Error(
                            $"Request in preflight queue had hash with value of 0. Discarding request for path:'{requestContext.ServicePath}' for app:'{requestContext.Application.AppName}'");
                    }

                    continue;
                }

                // Later duplicates within one drain are marked with a fate and never preflighted;
                // only the first request with a given hash goes out.
                if (!cache.Add(hash))
                {
                    //set the fate to something - this won't need preflight during this window again
                    requestContext.Fate = "LateStageSuppress";
                    continue;
                }
                // Lazy iterator: hashing and duplicate marking happen as Batch consumes the
                // sequence, inside the try of SendQueuedRequests.
                yield return requestContext;
            }
        }

        /// <summary>
        /// TS can handle up to 1000 names, but not using delimiter, so we'll use a comma separated list.  
        /// </summary>
        private void SendDesiredRequests(List<TeamServerBaseRequest> requests, string commaSeparatedIds)
        {
            List<int> requestIds = new List<int>();

            // Remove the wrapping quotes in Json output.
            if (commaSeparatedIds.Contains("\""))
            {
                commaSeparatedIds = commaSeparatedIds.Replace("\"", "");
            }

            // The body is read as indexes into this batch's list, e.g. "0,*3,7" sends items 0, 3
            // and 7, with 3 preceded by an AppCreate.
            string[] ids = StringSplitUtil.Split(commaSeparatedIds, StringSplitUtil.CommaSeparator);

            for (int i = 0; i < ids.Length; i++)
            {
                // A "*" marks an index whose app must be created before its finding is sent; the
                // marker is removed before parsing.
                if (ids[i].Contains("*"))
                {
                    ids[i] = ids[i].Replace("*", string.Empty);
                    if (int.TryParse(ids[i], out var intRequestId))
                    {
                        requestIds.Add(intRequestId);
                        // The index is used unchecked, so an index at or beyond the batch size
                        // throws and sends the whole drain into the retry path.
                        SendDesiredTraceRequest(requests[intRequestId], sendAppCreate: true);
                    }
                }
                else
                {
                    if (int.TryParse(ids[i], out var intRequestId))
                    {
                        requestIds.Add(intRequestId);
                        SendDesiredTraceRequest(requests[intRequestId]);
                    }
                }
            }

            // Indexes that fail to parse are skipped and those requests are logged as Preflighted.
            UpdateAndLogTraceFate(requests, requestIds);
        }

        private void SendDesiredTraceRequest(TeamServerBaseRequest request, bool sendAppCreate = false)
        {
            if (sendAppCreate)
            {
                var app = request.Application;
                var setup = new AppCreateRequest(request.Server, app, _configuration);

                var response = SendRequest(setup);

                _appCreateResponseProcessor.Process(app, response);

                // The AppCreate response may turn analysis off for the app, in which case the
                // finding itself is not sent.
                if (!app.ShouldBeAnalyzed)
                {
                    return;
                }
            }

            SendRequest(request);
        }

        private void UpdateAndLogTraceFate(List<TeamServerBaseRequest> requests, List<int> requestIds)
        {
            for (var i = 0; i < requests.Count; ++i)
            {
                var request = requests[i];
                if (string.IsNullOrEmpty(request.Fate))
                {
                    // A fate already set, such as by duplicate suppression, is kept; otherwise
                    // requests named by the server are NewFinding and the rest Preflighted.
                    request.Fate = requestIds.Contains(i) ? "NewFinding" : "Preflighted";
                }

                if (request is TraceRequest traceReport)
                {
                    _log.LogTraceFate(request, traceReport.RuleId);
                }
            }
        }

        /// <summary>
        /// Send a synchronous request
        /// </summary>
        private TeamServerResponse SendRequest(TeamServerBaseRequest request)
        {
            // A paused client gets FailureResponse without touching the HTTP client.
            if (_acceptRequestsWaitUntil > DateTime.UtcNow)
            {
                return FailureResponse;
            }

            TeamServerResponse response = FailureResponse;
            Exception exception = null;

            try
            {
                // Synchronous send
                response = _httpClient.Send(request);
            }
            catch (AggregateException ex)
            {
                exception = ex.Flatten();
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                // Runs in finally so every outcome, including a thrown send, updates
                // connection state; response stays FailureResponse when the send threw, so the
                // error branch sees the exception.
                if (response.Status == ResponseStatus.Success)
                {
                    HandleRequestSuccess();
                }
                else
                {
                    HandleRequestError(request, response, exception);
                }
            }

            return response;
        }

        private async Task<TeamServerResponse> SendRequestAsync(TeamServerBaseRequest request, CancellationToken connectionCancellationToken)
        {
            if (_acceptRequestsWaitUntil > DateTime.UtcNow)
            {
                return FailureResponse;
            }

            TeamServerResponse response;
            Exception exception = null;

            try
            {
                // Asynchronous send
                response = await _httpClient.SendAsync(request, connectionCancellationToken);
            }
            catch (AggregateException ex)
            {
                exception = ex.Flatten();
                response = FailureResponse;
            }
            catch (Exception ex)
            {
                exception = ex;
                response = FailureResponse;
            }

            if (response.Status == ResponseStatus.Success)
            {
                HandleRequestSuccess();
            }
            else
            {
                HandleRequestError(request, response, exception);
            }

            return response;
        }

        /// <summary>
        /// Updates the connection state and TeamServerConnected if needed
        /// </summary>
        private void HandleRequestSuccess()
        {
            // Connects only when not connected and not paused, and rechecks both under the lock so
            // TeamServerConnected fires once.
            if (!_connected && DateTime.UtcNow > _acceptRequestsWaitUntil)
            {
                var shouldLockBeTaken = false;

                try
                {
                    Monitor.Enter(_connectionStatus, ref shouldLockBeTaken);

                    if (!_connected)
                    {
                        if (DateTime.UtcNow > _acceptRequestsWaitUntil)
                        {
                            _connected = true;
                            _connectionStatus?.TeamServerConnected();
                        }
                    }
                }
                finally
                {
                    if(shouldLockBeTaken)
                    {
                        Monitor.Exit(_connectionStatus);
                    }
                }
            }
        }

        /// <summary>
        /// Logs the failed request and updates the connection state if needed
        /// </summary>
        private void HandleRequestError(TeamServerBaseRequest request, TeamServerResponse response, Exception exception)
        {
            var shortMessage = GetShortErrorMessage(request, response, exception);

            // Auth errors are detected from either the response status or the HTTP code and pause
            // this client and, through the notifier, the others.
            if (response.Status == ResponseStatus.AuthError || HttpResponseHelper.IsAuthenticationError(response.ResponseCode))
            {
                Logger.Error("Authentication error with Vantorix." +
                    string.Format(" Further communication will be disabled for {0} minutes. ", AuthErrorDelay.TotalMinutes) + shortMessage);
                HandleAuthError(response.ResponseCode, shortMessage);
                return;
            }

            // Timeouts are only logged; the request is not retried.
            if (response.Status == ResponseStatus.RetryNeeded)
            {
                Logger.Debug(
                    "Vantorix response timed out for: " + request.ServicePath + ". Agent should retry request in 15 minutes. (This will be implemented in a future version.)");
                return;
            }

            // Exceptions are logged but, unlike plain error responses, not reported to the
            // connection status.
            if (exception != null)
            {
                Logger.Error("Exception communicating with Vantorix. Error: " + shortMessage);
                return;
            }

            Logger.Warn(shortMessage);
            _connectionStatus.RequestError(shortMessage);
        }

        /// <summary>
        /// For Auth Errors we want to pause all communication.
        /// </summary>
        private void HandleAuthError(HttpStatusCode responseCode, string errorMessage)
        {
            PauseCommunication(responseCode, errorMessage);
            _pausableClientNotifier.PauseClients(this, responseCode, errorMessage);
        }
        
        private static string GetShortErrorMessage(TeamServerBaseRequest request, TeamServerResponse response, Exception exception)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat("Error communicating with Vantorix for request URL:'{0}'.", request.ServicePath);

            if (!string.IsNullOrEmpty(response.Url))
            {
                // The code is shown only when a URL was recorded and the code is not Unused, so
                // exception-only failures carry no code.
                if (response.ResponseCode != HttpStatusCode.Unused)
                {
                    stringBuilder.AppendFormat(" [code:({0}) {1}]", (int)response.ResponseCode, response.ResponseCode);
                }
            }

            if (exception != null)
            {
                stringBuilder.AppendFormat(" Exception: {0}", exception);
            }

            return stringBuilder.ToString();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Queue and scheduler are nulled on dispose; later Send or scheduled calls on a
                // disposed client are not guarded against.
                if (_preflightQueue != null)
                {
                    _preflightQueue.ClearByDequeuing();
                    _preflightQueue = null;
                }
                if (_queueScheduler != null)
                {
                    _queueScheduler.ScheduledEvent -= SendQueuedRequests;
                    _queueScheduler.Dispose();
                    _queueScheduler = null;
                }
                if (_httpClient != null)
                {
                    _httpClient.Dispose();
                    _httpClient = null;
                }
            }

            _disposed = true;
        }

        /// <summary>
        /// Private class that represents a requests that will be queued
        /// </summary>
        private class QueuedItem<T>
        {
            public T Item { get; set; }

            public int Attempts { get; set; }

            public QueuedItem(T item)
            {
                Item = item;
            }
        }
    }
}
