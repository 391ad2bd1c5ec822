using Telrario.RemoteServices.DataContracts;
using Telrario.RemoteServices.DataContracts.Messages;
using QuanoBex.Model.TrayEventArgs;
using System;

namespace QuanoBex.Model
{
    /// <summary>
    /// The complete shared state for the Service and Tray apps.
    /// </summary>
    public class AgentState
    {
        public event EventHandler<ServiceStatusChangedEventArgs> OnServiceStatusChanged;

        public event EventHandler<ConnectionStatusChangedEventArgs> OnConnectionStatusChanged;

        public event EventHandler<AppStatusChangedEventArgs> OnIISFullAppStatusChanged;

        public event EventHandler<IISExpressAppStatusChangedEventArgs> OnIISExpressAppStatusChanged;

        public event EventHandler<TelrarioHealthChangedEventArgs> OnTelrarioHealthChanged;

        public event EventHandler<CoreErrorChangedEventArgs> OnCoreErrorChanged;

        public event EventHandler<ServiceSensorStatusChangedEventArgs> OnServiceSensorStatusChanged;

        public String TeamServerUrl
        {
            get
            {
                return _teamServerUrl;
            }
            set
            {
                _teamServerUrl = value;
                try
                {
                    Uri teamServerUri = new Uri(_teamServerUrl);
                    TeamServerHost = teamServerUri.Host;
                }
                catch (ArgumentNullException)
                {
                    // A null URL makes the host the literal text "null" rather than a null
                    // reference.
                    TeamServerHost = "null";
                }
                catch (UriFormatException)
                {
                    // A relative or malformed URL is used unchanged as the host.
                    TeamServerHost = _teamServerUrl;
                }
            }
        }
        /// <summary>
        /// Path of the Data folder for Telrario agent with Environment.SpecialFolder.CommonApplicationData specified
        /// </summary>
        public String TelrarioDataDirectory { get; set; }


        public bool TelrarioEnvVariablesSet
        {
            get
            {
                return _telrarioEnvVarsSet;
            }
            set
            {
                // The IIS Express event is raised with the unchanged app status, so listeners
                // learn of the environment-variable change even when the app status itself stays
                // the same.
                if (value != _telrarioEnvVarsSet)
                {
                    _telrarioEnvVarsSet = value;
                    // Update IIS Express' health
                    OnIISExpressAppStatusChanged?.Invoke(null, new IISExpressAppStatusChangedEventArgs(_iisExpressAppStatus, _telrarioEnvVarsSet));
                }
            }
        }

        /// <summary>
        /// Telrario Host Name extracted from the TeamServerUrl
        /// </summary>
        public string TeamServerHost { get; private set; } = null;

        /// <summary>
        /// Initializes a clean, ready-to-run state
        /// </summary>
        public AgentState()
        {
            // Set "unknown" connection status
            _connection = new ConnectionStatus(
                status: TeamServerStatus.Unknown);

            // All good
            _error = new CoreError(String.Empty, CoreErrorType.None);
        }

        /// <summary>
        /// Controls the agent service, not concurrency-safe
        /// </summary>
        public ServiceStatus Service
        {
            get
            {
                return _service;
            }
            set
            {
                if (_service != value)
                {
                    _service = value;

                    // Clear last error
                    switch (_service)
                    {
                        case ServiceStatus.Starting:
                        case ServiceStatus.Stopping:
                        case ServiceStatus.Stopped:
                            // Entering Starting, Stopping or Stopped drops the last error, but
                            // Running and NotInstalled keep it. The field is written directly, so
                            // no error event is raised, and the clearing happens before the
                            // service event so handlers see the cleared error.
                            _error = new CoreError();
                            break;
                    }

                    // Notify service status change
                    OnServiceStatusChanged?.Invoke(null, new ServiceStatusChangedEventArgs(_service));
                    // Update this app's health
                    RefreshHealth();
                }
            }
        }

        /// <summary>
        /// Currently known connection status, not concurrency-safe
        /// </summary>
        public ConnectionStatus Connection
        {
            get
            {
                return _connection;
            }
            set
            {
                // A change is detected only through TeamServerStatus, so a new value with the same
                // status but a different status code or message is discarded and no event is
                // raised.
                if (_connection.TeamServerStatus != value.TeamServerStatus)
                {
                    // On a disconnect, a status code other than 200 and below 500 (a 404, for
                    // example) is recorded as HTTP_Other, while a 503 leaves the error alone. This
                    // happens before RefreshHealth, so handlers of the connection event already
                    // see the new error.
                    _connection = value;

                    // Reconnecting clears only HTTP errors, and it does so by writing the field
                    // directly, so OnCoreErrorChanged is not raised for that reset.
                    if (_connection.TeamServerStatus == TeamServerStatus.Connected)
                    {
                        // Reset HTTP error once connected again
                        if (_error.IsHttpError())
                            _error = new CoreError();
                    }
                    else if (_connection.TeamServerStatus == TeamServerStatus.Disconnected)
                    {
                        // Other connection error, neither HTTP 200 nor server error 5xx
                        if (_connection.StatusCode != 200 && _connection.StatusCode < 500)
                            Error = new CoreError(_connection.ErrorMessage, CoreErrorType.HTTP_Other);
                    }

                    // Update this app's health
                    RefreshHealth();
                    // Notify connection status change
                    OnConnectionStatusChanged?.Invoke(null, new ConnectionStatusChangedEventArgs(_connection));
                }
            }
        }

        /// <summary>
        /// When True, set the IIS Sites as being analyzed/monitored
        /// </summary>
        public bool IISExpressAppsBeingAnalyzed
        {
            get => _iisExpressAppsBeingAnalyzed;
            set
            {
                // The flag is stored without a change check, but IISExpressAppStatus raises events
                // only when the status really changes, so setting the same value twice notifies
                // once.
                _iisExpressAppsBeingAnalyzed = value;
                IISExpressAppStatus = _iisExpressAppsBeingAnalyzed
                    ? TelrarioApplicationStatus.Analyzing
                    : TelrarioApplicationStatus.NotLoaded;
            }
        }

        /// <summary>
        /// When True, set the IIS Sites not related to IIS Express as being analyzed/monitored
        /// </summary>
        public bool IISFullAppsBeingAnalyzed
        {
            get => _iisFullAppsBeingAnalyzed;
            set
            {
                // The flag only drives IISFullAppStatus; the status can later be forced to
                // NotLoaded by ServiceSensorStatus while this flag still reads true.
                _iisFullAppsBeingAnalyzed = value;
                IISFullAppStatus = _iisFullAppsBeingAnalyzed
                    ? TelrarioApplicationStatus.Analyzing
                    : TelrarioApplicationStatus.NotLoaded;
            }
        }

        /// <summary>
        /// When this changes, update the IIS status
        /// </summary>
        public SensorStatus ServiceSensorStatus
        {
            get => _serviceSensorStatus;
            set
            {
                if (_serviceSensorStatus != value)
                {
                    _serviceSensorStatus = value;

                    // Notify service status change
                    OnServiceSensorStatusChanged?.Invoke(null, new ServiceSensorStatusChangedEventArgs(value));

                    // A stopped sensor forces the full IIS app to NotLoaded after the sensor
                    // event, which can in turn raise the app status event and refresh health.
                    if (_serviceSensorStatus == SensorStatus.Stopped)
                        IISFullAppStatus = TelrarioApplicationStatus.NotLoaded;
                }
            }
        }

        public TelrarioApplicationStatus IISFullAppStatus
        {
            get => _iisFullAppStatus;
            private set
            {
                if (_iisFullAppStatus != value)
                {
                    // The notification comes before RefreshHealth, so the health event follows the
                    // app status event.
                    _iisFullAppStatus = value;
                    // Notify app status change
                    OnIISFullAppStatusChanged?.Invoke(null, new AppStatusChangedEventArgs(_iisFullAppStatus));
                    // Update this app's health
                    RefreshHealth();
                }
            }
        }

        public TelrarioApplicationStatus IISExpressAppStatus
        {
            get => _iisExpressAppStatus;
            private set
            {
                if (_iisExpressAppStatus != value)
                {
                    _iisExpressAppStatus = value;
                    // Notify IIS Express change
                    OnIISExpressAppStatusChanged?.Invoke(null, new IISExpressAppStatusChangedEventArgs(_iisExpressAppStatus, _telrarioEnvVarsSet));
                    // Update this app's health
                    RefreshHealth();
                }
            }
        }

        public TelrarioHealth Health
        {
            get => _health;
            set
            {
                if (_health != value)
                {
                    // Every event in this class is raised with a null sender; handlers must get
                    // the state from the event arguments.
                    _health = value;
                    OnTelrarioHealthChanged?.Invoke(null, new TelrarioHealthChangedEventArgs(_health));
                }
            }
        }

        // Never called within a lock
        private void RefreshHealth()
        {
            // Health starts as Error and is raised only for a running service that is connected.
            // For example, Running but Disconnected stays Error, NotInstalled stays Error, and
            // Starting, Stopping or Stopped give NotRunning.
            TelrarioHealth newHealth = TelrarioHealth.Error;

            if (_service != ServiceStatus.NotInstalled)
            {
                if (_service == ServiceStatus.Running)
                {
                    if (_connection.TeamServerStatus == TeamServerStatus.Connected)
                    {
                        // Check if neither the IIS Full app nor the IIS Express app is loaded
                        if (_iisFullAppStatus == TelrarioApplicationStatus.NotLoaded
                          && _iisExpressAppStatus == TelrarioApplicationStatus.NotLoaded)
                            newHealth = TelrarioHealth.NoApplicationsAnalyzed;
                        else
                            newHealth = TelrarioHealth.Healthy;
                    }
                }
                else
                    newHealth = TelrarioHealth.NotRunning;
            }

            // Finally, update
            Health = newHealth;
        }

        /// <summary>
        /// Last core error that occurred, not concurrency-safe
        /// </summary>
        public CoreError Error
        {
            get
            {
                return _error;
            }
            set
            {
                // A new error is stored when its type or its message differs from the current
                // ones. A value equal in both is ignored.
                if ((_error.ErrorType != value.ErrorType)
                  || (_error.Message != value.Message))
                {
                    _error = value;
                    OnCoreErrorChanged?.Invoke(null, new CoreErrorChangedEventArgs(_error));
                }
            }
        }

        private String _teamServerUrl = null;
        private bool _telrarioEnvVarsSet = false;
        private ServiceStatus _service = ServiceStatus.NotInstalled;
        /// <summary>
        /// This field stays null until the constructor sets it to Unknown; the Connection setter
        /// and RefreshHealth read it without a null check.
        /// </summary>
        private ConnectionStatus _connection = null;
        private bool _iisFullAppsBeingAnalyzed = false;
        private bool _iisExpressAppsBeingAnalyzed = false;
        private TelrarioApplicationStatus _iisFullAppStatus = TelrarioApplicationStatus.NotLoaded;
        private TelrarioHealth _health = TelrarioHealth.Unknown;
        private CoreError _error = null;
        private TelrarioApplicationStatus _iisExpressAppStatus = TelrarioApplicationStatus.NotLoaded;
        private SensorStatus _serviceSensorStatus = SensorStatus.Stopped;
    }
}
