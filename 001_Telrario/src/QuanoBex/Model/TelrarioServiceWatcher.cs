/*
 * Polls the Windows service named DotnetAgentSvc every intervalMs through a PeriodicActionRunner
 * and writes its mapped status into the shared AgentState. When the service is stopped, each poll
 * also looks for a LastStartFailure.log in the data directory. If that file was written less than
 * a minute ago, its text, with the stack trace cut off, becomes a CoreError on AgentState and is
 * raised through OnServiceStartFailure. The file is deleted after every check, so a given failure
 * is normally reported once. Dispose stops the polling job before it disposes the
 * ServiceController the job reads from.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.ServiceProcess;

using Telrario.Common.Utilities;
using Telrario.RemoteServices.DataContracts.Messages;
using QuanoBex.Logs;
using QuanoBex.Model.TrayEventArgs;

namespace QuanoBex.Model
{
    internal class TelrarioServiceWatcher : IDisposable
    {
        /// <summary>
        /// Stored here but only handed to the runner in the constructor.
        /// </summary>
        private int _intervalMs;

        private const string TelrarioServiceName = "DotnetAgentSvc";
        private ServiceController _telrarioServiceController;
        private bool _disposed;
        private readonly PeriodicActionRunner _serviceStatusJob;
        private readonly ITelrarioDirectoryProvider _directoryProvider;
        private AgentState _agentState;

        /// <summary>
        /// One minute: a failure file older than this is ignored but still deleted.
        /// </summary>
        private static TimeSpan _serviceStartErrorWindow = new TimeSpan(0, 1, 0);

        public event EventHandler<ServiceStartFailureEventArgs> OnServiceStartFailure;

        internal TelrarioServiceWatcher(AgentState agentState, ITelrarioDirectoryProvider directoryProvider, int intervalMs)
        {
            _agentState = agentState;
            _directoryProvider = directoryProvider;
            _intervalMs = intervalMs;
            _telrarioServiceController = new ServiceController(TelrarioServiceName);
            _serviceStatusJob = new PeriodicActionRunner(GetUpdatedServiceStatusAndFireEvents, intervalMs);
        }

        /// <summary>
        /// Gets updated service status and fire events based on status.
        /// </summary>
        private void GetUpdatedServiceStatusAndFireEvents()
        {
            var serviceStatus = GetCurrentServiceStatus();

            // Set generic service status field
            _agentState.Service = serviceStatus;

            // Look for recent .NET Agent service start failure
            if (serviceStatus == ServiceStatus.Stopped)
            {
                var errorMsg = CheckForLastFailure();
                if (errorMsg != null)
                {
                    _agentState.Error = new CoreError(errorMsg, CoreErrorType.StartServiceFailure);
                    // The event is raised with a null sender, so handlers get only the message
                    // from the event args.
                    OnServiceStartFailure?.Invoke(null, new ServiceStartFailureEventArgs(errorMsg));
                }
            }
        }

        /// <summary>
        /// Maps the controller's seven states onto the agent's smaller set: pending-continue counts
        /// as Starting, pending-pause as Stopping, and Paused as Stopped.
        /// </summary>
        private ServiceStatus GetCurrentServiceStatus()
        {
            // Query new status 
            _telrarioServiceController.Refresh();

            // Update values
            ServiceStatus serviceStatus;
            try
            {
                // Reading Status for a service that does not exist throws
                // InvalidOperationException, which the catch below turns into NotInstalled.
                var serviceStatusEnum = _telrarioServiceController.Status;

                // Compare to enum
                switch (serviceStatusEnum)
                {
                    case ServiceControllerStatus.Stopped:
                        serviceStatus = ServiceStatus.Stopped;
                        break;
                    case ServiceControllerStatus.StartPending:
                        serviceStatus = ServiceStatus.Starting;
                        break;
                    case ServiceControllerStatus.StopPending:
                        serviceStatus = ServiceStatus.Stopping;
                        break;
                    case ServiceControllerStatus.Running:
                        serviceStatus = ServiceStatus.Running;
                        break;
                    case ServiceControllerStatus.ContinuePending:
                        serviceStatus = ServiceStatus.Starting;
                        break;
                    case ServiceControllerStatus.PausePending:
                        serviceStatus = ServiceStatus.Stopping;
                        break;
                    case ServiceControllerStatus.Paused:
                        serviceStatus = ServiceStatus.Stopped;
                        break;
                    default:
                        // Only InvalidOperationException is caught, so this exception leaves the
                        // method and reaches the periodic runner.
                        throw new InvalidCastException("Unknown service status return from DotnetAgentSvc ServiceController [" + _telrarioServiceController.Status + "]");
                }
            }
            catch (InvalidOperationException)
            {
                // Service not found--Ignore
                serviceStatus = ServiceStatus.NotInstalled;
            }

            return serviceStatus;
        }

        /// <summary>
        /// If last start attempt failed before 1 minute, display its message in log window for the user.
        /// </summary>
        /// <returns>The most recent log message, or null if there was no tag file present with a less than a minute TTL.</returns>
        public string CheckForLastFailure()
        {
            string processedErrMsg = null;

            var logFile = Path.Combine(_directoryProvider.DataDirectory, "LastStartFailure.log");
            if (File.Exists(logFile))
            {
                var lastStartFile = new FileInfo(logFile);
                // Example: a file last written 30 seconds ago is within the window and is read,
                // while one written 90 seconds ago is skipped, leaving the result null.
                if (DateTime.Now - lastStartFile.LastWriteTime < _serviceStartErrorWindow)
                {
                    try
                    {
                        string errMsg = File.ReadAllText(logFile);
                        // Cuts the text at the first line break followed by the indented "at "
                        // frame lines, e.g. "Start failed\r\n   at Foo()" becomes "Start failed";
                        // text with no such frame is kept whole.
                        var stackStart = errMsg.IndexOf(Environment.NewLine + "   at ", StringComparison.Ordinal);
                        if (stackStart >= 0)
                        {
                            errMsg = errMsg.Substring(0, stackStart);
                        }

                        processedErrMsg = errMsg;
                    }
                    catch (Exception)
                    {
                        // A fixed fallback message is used if the file cannot be read, so a recent
                        // failure is still reported.
                        processedErrMsg = ".NET Agent Windows Service failed to start. Check Event Viewer and agent logs for details.";
                    }
                }

                // Deletion runs whether or not the file was inside the window, which keeps stale
                // failures from being read again on later polls.
                try
                {
                    // Delete the file
                    File.Delete(logFile);
                }
                catch (Exception)
                {
                    // We don't really care if this fails
                }
            }

            return processedErrMsg;
        }

        /// <summary>
        /// No finalizer is declared, so this is reached only through Dispose() with disposing set
        /// to true, and _disposed makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_serviceStatusJob != null)
                    {
                        // Stop thread
                        _serviceStatusJob.Dispose();
                    }

                    if (_telrarioServiceController != null)
                    {
                        // Dispose of ServiceController
                        _telrarioServiceController.Dispose();
                        // Cleared so the disposed controller is not kept reachable from this
                        // object.
                        _telrarioServiceController = null;
                    }
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
    }
}
