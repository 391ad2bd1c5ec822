/*
 * Polls a local service through a pipe client on its own thread every two seconds. Each pass
 * copies config, connection and sensor status into the shared AgentState and raises events for
 * applications, app pools, queued messages and connection changes. The constructor starts the
 * thread at once. A pass reloads config and team server status first whenever the pipe is not
 * known to be connected or a caller has set NeedsInitialization. A ServiceCommException anywhere
 * in a pass marks the pipe disconnected, and all events are raised on the polling thread.
 */
using Telrario.Common.Utilities;
using Telrario.RemoteServices;
using Telrario.RemoteServices.DataContracts;
using Telrario.RemoteServices.DataContracts.Messages;
using QuanoBex.Model.ServiceCommClient.RemoteEventArgs;
using QuanoBex.Util;
using System;
using System.Threading;

namespace QuanoBex.Model.ServiceCommClient
{
    public class MessageController : IDisposable
    {
        /// <summary>
        /// Last pipe error reported to subscribers, kept so the same failure is not announced again
        /// on every pass.
        /// </summary>
        private string _currentPipeErrorMessage;
        private bool _disposed;
        private readonly ICommClient _serviceCommClient;
        private readonly ITelrarioDirectoryProvider _directoryProvider;

        public event EventHandler OnCloseTrayMessageReceived;
        public event EventHandler<CoreMessageEventArgs> OnCoreMessageReceived;
        public event EventHandler<NotificationMessageEventArgs> OnNotificationMessageReceived;
        public event EventHandler<AppPoolsEventArgs> OnReceivedAppPools;
        public event EventHandler<ApplicationsEventArgs> OnReceivedApplications;
        public event EventHandler<ApplicationsEventArgs> OnReceivedExpressApplications;
        public event EventHandler<StatusEventArgs> OnRemoteStatusReceived;
        public event EventHandler<ConfigSettingsEventArgs> OnConfigSettingsReceived;
        public bool PipeConnected { get; private set; }
        /// <summary>
        /// The public setter lets other code force the next pass to reload config and team server
        /// status.
        /// </summary>
        public bool NeedsInitialization { get; set; }

        /// <summary>
        /// Read once at the top of each pass, so after Dispose clears it the loop can still finish
        /// its current pass and sleep.
        /// </summary>
        private bool _messageThreadRunning;
        private const int _messageThreadSleepTime = 2000;
        /// <summary>
        /// Starts at DateTime.MinValue so the first fetch passes the earliest possible time.
        /// </summary>
        private DateTime _lastMessageQueueRequest = DateTime.MinValue;
        private readonly AgentState _agentState;

        public MessageController(AgentState agentState, ITelrarioDirectoryProvider directoryProvider)
        {
            _directoryProvider = directoryProvider;
            // The client is created here rather than passed in, so it is always a PipeCommClient.
            _serviceCommClient = new PipeCommClient();
            _agentState = agentState;
            NeedsInitialization = true;
            _messageThreadRunning = true;
            // A Thread is a foreground thread by default, so this loop keeps running until Dispose
            // stops it.
            var messagePollThread = new Thread(MessagePollLoop);
            messagePollThread.Start();
        }

        private void MessagePollLoop(object state)
        {
            while (_messageThreadRunning)
            {
                try
                {
                    // Example: on the first pass PipeConnected is false and NeedsInitialization is
                    // true, so config loads. After a pipe error PipeConnected is false again, so
                    // the next pass reloads before anything else.
                    if (!PipeConnected || NeedsInitialization)
                    {
                        InitializeConfigSettings();
                        _agentState.Connection = new ConnectionStatus(_serviceCommClient.GetTeamServerStatus());
                        // Cleared only after both calls succeed. If either throws, the flag stays
                        // set and the next pass retries.
                        NeedsInitialization = false;
                    }

                    UpdateApplications();
                    ProcessMessageQueue();

                    // Connected is reported only after a whole pass succeeds, and only on the
                    // change from false to true, so subscribers see one event per reconnect.
                    if (!PipeConnected)
                    {
                        PipeConnected = true;
                        OnRemoteStatusReceived?.Invoke(this, new StatusEventArgs(PipeConnected));
                    }
                }
                catch (ServiceCommException serviceCommException)
                {
                    // Example: two passes failing with the same message raise one event. A
                    // different message while still disconnected raises another.
                    if (PipeConnected || _currentPipeErrorMessage != serviceCommException.Message)
                    {
                        PipeConnected = false;
                        _currentPipeErrorMessage = serviceCommException.Message;
                        OnRemoteStatusReceived?.Invoke(this, new StatusEventArgs(false, _currentPipeErrorMessage));
                    }
                }
                // The sleep follows both success and ServiceCommException, so a failing pipe is
                // retried every 2000 ms. Other exception types are not caught here and leave the
                // loop.
                Thread.Sleep(_messageThreadSleepTime);
            }
        }

        private void InitializeConfigSettings()
        {
            var config = _serviceCommClient.GetConfigSettings();
            _agentState.TeamServerUrl = config.TeamServerLoginUrl;
            _agentState.TelrarioDataDirectory = config.TelrarioDataDirectory;
            _agentState.TelrarioEnvVariablesSet = QuanoBexUtilities.AreTelrarioEnvVarsSet(_directoryProvider.DataDirectory);
            // The sender is null here, while the other events pass this.
            OnConfigSettingsReceived?.Invoke(null, new ConfigSettingsEventArgs(config));
        }

        private void UpdateApplications()
        {
            var sensorStatus = _serviceCommClient.GetServiceSensorStatus();

            // Any status other than Stopped or Running leaves the stored sensor status
            // unchanged.
            if (sensorStatus == ServiceSensorStatus.Stopped)
            {
                if (_agentState.ServiceSensorStatus != SensorStatus.Stopped)
                {
                    _agentState.ServiceSensorStatus = SensorStatus.Stopped;
                }
            }
            else if (sensorStatus == ServiceSensorStatus.Running)
            {
                if (_agentState.ServiceSensorStatus != SensorStatus.Running)
                {
                    _agentState.ServiceSensorStatus = SensorStatus.Running;
                }
            }

            var applications = _serviceCommClient.GetApplications(ServerType.IIS_Full);
            if (applications != null)
            {
                OnReceivedApplications?.Invoke(this, new ApplicationsEventArgs(applications));
            }

            var expressApplications = _serviceCommClient.GetApplications(ServerType.IIS_Express);
            if (expressApplications != null)
            {
                OnReceivedExpressApplications?.Invoke(this, new ApplicationsEventArgs(expressApplications));
            }

            var applicationPools = _serviceCommClient.GetApplicationPools();
            if (applicationPools != null)
            {
                // Sorts each pool's Applications array in place before subscribers see it, using
                // the element type's default comparer.
                applicationPools.ForEach(appPool => Array.Sort(appPool.Applications));
                OnReceivedAppPools?.Invoke(this, new AppPoolsEventArgs(applicationPools));
            }
        }

        private void ProcessMessageQueue()
        {
            var queryTime = DateTime.Now;
            var serviceMessages = _serviceCommClient.GetQueuedMessages(_lastMessageQueueRequest);
             // The cursor is advanced to the local time taken before the fetch, so a message
             // queued while the fetch runs is asked for again on the next poll (and may arrive
             // twice) rather than missed.
             _lastMessageQueueRequest = queryTime;
            if (serviceMessages != null)
            {
                foreach (var serviceMessage in serviceMessages)
                {
                    var messageType = serviceMessage.MessageType;
                    // Each case casts the message to the class matching its type tag. Types not
                    // listed are skipped.
                    switch (messageType)
                    {
                        case ServiceMessageType.TeamServerUpdate:
                            var teamServerMessage = (TeamServerUpdateMessage)serviceMessage;
                            // The same Connection property is set during initialization from a
                            // bare status. Here it also carries the error text, time stamp and
                            // status code.
                            _agentState.Connection = new ConnectionStatus(teamServerMessage.TeamServerStatus,
                                teamServerMessage.TeamServerErrorMessage, teamServerMessage.TimeStamp, teamServerMessage.StatusCode);
                            break;
                        case ServiceMessageType.CoreMessage:
                            ReceiveRemoteCoreMessage((CoreMessage)serviceMessage);
                            break;
                        case ServiceMessageType.CoreNotification:
                            ReceiveRemoteNotificationMessage((NotificationMessage)serviceMessage);
                            break;
                        case ServiceMessageType.CloseTray:
                            ReceiveRemoteCloseTrayMessage();
                            break;
                        case ServiceMessageType.Error:
                            // Later Error messages in the same batch overwrite earlier ones, so
                            // only the last is kept.
                            _agentState.Error = (CoreError)serviceMessage;
                            break;
                    }
                }
            }
        }

        private void ReceiveRemoteCoreMessage(CoreMessage coreMessage)
        {
            OnCoreMessageReceived?.Invoke(this, new CoreMessageEventArgs(coreMessage));
        }

        private void ReceiveRemoteNotificationMessage(NotificationMessage notification)
        {
            OnNotificationMessageReceived?.Invoke(this, new NotificationMessageEventArgs(notification));
        }

        private void ReceiveRemoteCloseTrayMessage()
        {
            // Passes null rather than EventArgs.Empty, so handlers must not dereference their
            // event argument.
            OnCloseTrayMessageReceived?.Invoke(this, null);
        }

        public TeamServerStatus GetTeamServerStatus()
        {
            // PipeConnected reflects the last pass only, so this call can still throw
            // ServiceCommException, which is not caught here.
            if (PipeConnected)
            {
                return _serviceCommClient.GetTeamServerStatus();
            }
            else
            {
                return TeamServerStatus.Unknown;
            }
        }

        /// <summary>
        /// Does not wait for the thread. The loop may run one more pass after this returns.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                _messageThreadRunning = false;
            }

            _disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
