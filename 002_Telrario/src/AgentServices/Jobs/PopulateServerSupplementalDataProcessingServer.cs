/*
 * Runs as a long-lived job that, when IIS is present, sends a ServerRequest for the IIS server and
 * then repeatedly fills in that server's supplemental data and sends it as a ServerUpdateRequest.
 * Application name cache updates go through a debounced action, which sets an auto-reset event
 * that wakes the loop for another send. A semaphore keeps that signal from running during a send,
 * and cancellation also sets the event so the loop can exit.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrario.AgentServices.Model;
using Telrario.Common;
using Telrario.Common.Configurations;
using Telrario.Common.Processing;
using Telrario.Common.Telemetry.Data;
using Telrario.Common.Utilities;
using Telrario.TeamServer;
using Telrario.TeamServer.Requests;

namespace Telrario.AgentServices.Jobs
{
    public class PopulateServerSupplementalDataProcessingServer : IProcessingServer, IDisposable
    {
        /// <summary>
        /// Shared by the send loop and the debounced action, so a signal arriving mid-send waits
        /// until the send finishes and then wakes the next pass.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        private readonly AsyncAutoResetEvent _asyncEvent = new AsyncAutoResetEvent();
        private readonly IServiceData _serviceData;
        private readonly ServerSupplementalDataHelper _serverSupplementalDataHelper;
        private readonly ITeamServerCommunication _teamServerCommunication;
        private readonly IConfiguration _configuration;
        private readonly IApplicationNameCache _appNameCache;
        private readonly IDebounceAction _debounceAction;

        public string Name => "PopulateServerSupplementalDataProcessingServer";

        public PopulateServerSupplementalDataProcessingServer(IServiceData serviceData,
            ServerSupplementalDataHelper serverSupplementalDataHelper,
            ITeamServerCommunication teamServerCommunication,
            IConfiguration configuration,
            IDebounceFactory debounceFactory,
            IApplicationNameCache appNameCache)
        {
            _serviceData = serviceData;
            _serverSupplementalDataHelper = serverSupplementalDataHelper;
            _teamServerCommunication = teamServerCommunication;
            _configuration = configuration;
            _appNameCache = appNameCache;

            // The action's only job is setting the event under the semaphore; 2000 is handed to
            // the factory along with it.
            _debounceAction = debounceFactory.Create(async () =>
            {
                await _semaphore.WaitAsync();
                try
                {
                    _asyncEvent.Set();
                }
                finally
                {
                    _semaphore.Release();
                }
            }, 2000);

            appNameCache.ApplicationNameCacheUpdated += OnAppNameCacheOnApplicationNameCacheUpdated;
        }

        public async Task Process(CancellationToken cancellationToken, ProcessingServerContext processingServerContext)
        {
            // Without IIS the job asks its context to shut it down and returns before sending any
            // request.
            if (!_serviceData.IsIISPresent)
            {
                processingServerContext.ShutdownProcessingServer();
                return;
            }

            // Needed because the wait at the loop's end takes no token; without this, a cancelled
            // job would block until the next cache update.
            cancellationToken.Register(() =>
            {
                _asyncEvent.Set();
            });

            await _teamServerCommunication
                .SendRequest(new ServerRequest(_serviceData.IISFullServer, _configuration), cancellationToken);

            // The first pass sends an update at once; each later pass runs only after the event is
            // set.
            while (!cancellationToken.IsCancellationRequested)
            {
                await _semaphore.WaitAsync(cancellationToken);
                try
                {
                    await SendServerUpdateRequest(cancellationToken);
                }
                finally
                {
                    _semaphore.Release();
                }

                await _asyncEvent.WaitAsync(default(CancellationToken));
            }
        }

        private void OnAppNameCacheOnApplicationNameCacheUpdated(object sender, ApplicationNameCacheUpdatedArg applicationNameCacheUpdatedArg)
        {
            _debounceAction.Invoke();
        }

        private async Task SendServerUpdateRequest(CancellationToken cancellationToken)
        {
            // Populate fills the same SupplementalData object that is then passed to the update
            // request.
            _serverSupplementalDataHelper.Populate(_serviceData.IISFullServer.SupplementalData);

            await _teamServerCommunication
                .SendRequest(new ServerUpdateRequest(_serviceData.IISFullServer, _serviceData.IISFullServer.SupplementalData), cancellationToken);
        }

        public void Dispose()
        {
            // Unsubscribing first stops cache updates from invoking the debounce action after it
            // is disposed.
            _appNameCache.ApplicationNameCacheUpdated -= OnAppNameCacheOnApplicationNameCacheUpdated;
            _debounceAction.Dispose();
        }
    }
}
