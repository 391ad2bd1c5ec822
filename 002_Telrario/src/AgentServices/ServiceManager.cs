/*
 * Runs the agent service's lifecycle. Start records the startup time and logs the version. If the
 * "enable" setting is false it returns early; otherwise it starts the pipe server and detects the
 * platform. When full IIS is present, it registers a server definition for the worker process,
 * starts the app manager and reports app pools to the tray. It then marks the service Running and
 * starts processing. Status lives in the injected ServiceManagerState, so any other holder of that
 * object sees each transition made here.
 */
using Telrario.AgentServices.AppManager;
using Telrario.AgentServices.Logs;
using Telrario.AgentServices.Model;
using Telrario.AgentServices.Pipes;
using Telrario.AgentServices.Remote;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using Telrario.Common.Processing;
using NLog;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Telrario.AgentServices
{
    public class ServiceManager : IDisposable
    {
        /// <summary>
        /// Static, so one logger is shared by every instance of this class.
        /// </summary>
        private static readonly ILogger Logger = NLogManager.CreateLogger("ServiceManager");

        private readonly IServiceData _serviceData;
        private readonly IConfiguration _config;
        private readonly ITelrarioAppManager _appManager;
        private readonly IPlatformDetector _platformDetector;
        private readonly INamedPipeServer _namedPipeServer;
        private readonly IRemoteTrayController _trayController;
        /// <summary>
        /// Holds Status and StartupTime; the Status property reads and writes through this object
        /// instead of keeping its own field.
        /// </summary>
        private readonly ServiceManagerState _managerState;
        private readonly IProcessingServerManager _processingServerManager;
        private readonly IEventLogger _eventLogger;

        public ServiceManagerStatus Status
        {
            get => _managerState.Status;
            private set => _managerState.Status = value;
        }

        public ServiceManager(IServiceData serviceData,
                              IConfiguration config,
                              ITelrarioAppManager appManager,
                              IPlatformDetector platformDetector,
                              INamedPipeServer namedPipeServer,
                              IRemoteTrayController trayController,
                              ServiceManagerState managerState,
                              IProcessingServerManager processingServerManager,
                              IEventLogger eventLogger)
        {
            _serviceData = serviceData;
            _config = config;
            _processingServerManager = processingServerManager;
            _managerState = managerState;
            _trayController = trayController;
            _namedPipeServer = namedPipeServer;
            _platformDetector = platformDetector;
            _appManager = appManager;
            _eventLogger = eventLogger;
            // Starting in Stopped means a Stop call made before any Start skips stopping the pipe
            // server and resetting tray statistics.
            Status = ServiceManagerStatus.Stopped;
        }

        public void Start(OperatingSystem osInfo, CancellationToken cancellationToken)
        {
            // Set before the try block, so the startup time is recorded even when startup throws.
            _managerState.StartupTime = DateTimeOffset.Now;
            try
            {
                DoServiceStart(cancellationToken, osInfo);
            }
            catch (PlatformNotSupportedException ex)
            {
                Logger.Error(ex, $".NET Agent Windows Service failed to start. The platform is not supported.");
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $".NET Agent Windows Service failed to start due to generic exception.");
                throw;
            }
        }

        private void DoServiceStart(CancellationToken cancellationToken, OperatingSystem osInfo)
        {
            // Version of the executing assembly, used in both the log line and the tray message
            // below.
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            // Stays null when full IIS is absent.
            string? iisDetectedServerPath = null;

            Logger.Always($".NET Agent version '{version}' started.");
            Logger.Trace(() => $".NET Agent Service running in: {AppDomain.CurrentDomain.BaseDirectory}");
            Logger.Info(() => $"Fabrikam URL: {_config.GetStringValue("api.url")}");
            _trayController.SendCoreMessage($".NET Agent version '{version}' started.");
            Status = ServiceManagerStatus.Initializing;

            // When disabled, startup returns while Status is still Initializing, before the pipe
            // server starts.
            if (!_config.GetBoolValue("enable"))
            {
                var disabledMessage = "Fabrikam .NET Agent is not enabled and will not start. See the 'enable' configuration setting.";
                Logger.Warn(disabledMessage);
                _eventLogger.LogEvent(TelrarioLogLevel.Warning, disabledMessage);
                _trayController.SendError(RemoteServices.DataContracts.Messages.CoreErrorType.AgentDisabled, disabledMessage);
                return;
            }

            // The returned task is not awaited, so startup continues while the pipe server keeps
            // running.
            _namedPipeServer.Start(cancellationToken).ConfigureAwait(false);
            Logger.Debug(() => "Initializing Platform Info...");
            var platform = _platformDetector.Detect(osInfo);
            Logger.Info($"Detected '{platform.OSType}' (Version: {platform.OSVersion}) " +
                        $"with .NET Framework '{platform.InstalledNetFrameworkVersion}' installed.");
            Logger.Info($"Detected that IIS is {(platform.IISFullPresent ? "installed" : "absent")} and that IIS Express is {(platform.IsIISExpressInstalled ? "installed" : "absent")}.");
            if (platform.IISFullPresent)
            {
                Logger.Info($"Detected that IIS {platform.IISMajorVersion} is installed.");
                Logger.Debug(() => $"Checking for other CLR profilers.");

                _serviceData.IsIISPresent = true;
                // For example, an IISMajorVersion of 10 gives the id "iis10".
                var iisDefaultServerId = $"iis{platform.IISMajorVersion}";
                // Resolves to inetsrv\w3wp.exe under the Windows system folder.
                var defaultW3wpPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "inetsrv\\w3wp.exe");

                iisDetectedServerPath = _config.GetStringValue("server.path");

                // A missing or empty "server.path" setting falls back to the default
                // worker-process path.
                if (string.IsNullOrEmpty(iisDetectedServerPath))
                {
                    iisDetectedServerPath = defaultW3wpPath;
                }

                var iisDetectedServerRawName = _config.GetStringValue("server.name");

                var iisFullServerDef = new ServerDefinition(iisDefaultServerId, iisDetectedServerPath, iisDetectedServerRawName);

                // The server is keyed by the default path even when "server.path" configured a
                // different one.
                _serviceData.AddServer(defaultW3wpPath, iisFullServerDef);
                _serviceData.IISFullServer = iisFullServerDef;
                Logger.Debug(() => $"IIS {iisFullServerDef}");
                // Notifications are turned on for the IIS server's applications before the app
                // manager starts.
                _serviceData.IISFullServer.Applications.SetShouldSendRemoteNotifications(true);
                _appManager.Start();
                // The list is copied from the app pools known once the app manager has started.
                _trayController.SetAppPoolInfo(_serviceData.AppPools.Values.ToList());
            }
            // Reached both with and without IIS; only the disabled early return skips Running and
            // processing.
            Status = ServiceManagerStatus.Running;
            _processingServerManager.StartProcessing();
            Logger.Info("Service Startup Complete.");
        }

        public void Stop()
        {
            Logger.Info("Service is shutting down...");
            // Processing shutdown runs on every call, whatever the current status.
            _processingServerManager.Shutdown();
            // Also after a start that failed once the pipe server was running (Status still
            // Initializing).
            if (Status != ServiceManagerStatus.Stopped)
            {
                Logger.Info("Service is stopping...");
                _namedPipeServer.Stop();
                _trayController.ResetApplicationStatistics();
            }
            // Stopped is set even when the branch above was skipped, so a repeated Stop only shuts
            // down processing again.
            Status = ServiceManagerStatus.Stopped;
            Logger.Info("Service shut down successfully.");
        }

        public void Dispose()
        {
            // Only the app manager is disposed here; the other dependencies are left to their
            // owners.
            _appManager.Dispose();
        }
    }
}
