using System;
using Telrario.Common.Utilities;
using Telrario.RemoteServices.DataContracts;
using QuanoBex.Logs;
using QuanoBex.Model.ServiceCommClient;

namespace QuanoBex.Model
{
    /// <summary>
    /// TrayController class, Controller for QuanoBex App (System Tray implementation).
    /// </summary>
    internal class TrayController : IDisposable
    {
        /// <summary>
        /// Set once the first Dispose call completes, so later calls do nothing.
        /// </summary>
        private bool _disposed;

        internal AgentState AgentState { get; }
        internal HostInfo HostState { get; }
        internal MessageController MsgController { get; private set; }
        internal TelrarioServiceWatcher ServiceWatcher { get; private set; }

        /// <summary>
        /// Starts polling at once: the message controller every two seconds, the service watcher
        /// every second.
        /// </summary>
        internal TrayController(ITelrarioDirectoryProvider directoryProvider)
        {
            AgentState = new AgentState();
            HostState = new HostInfo();
            MsgController = new MessageController(AgentState, directoryProvider);
            ServiceWatcher = new TelrarioServiceWatcher(AgentState, directoryProvider, 1000);
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each owned object is disposed and then set to null, so it is released once and not used
        /// afterward. The watcher goes first, before the message controller.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Free managed resources here.
                    if (ServiceWatcher != null)
                    {
                        ServiceWatcher.Dispose();
                        ServiceWatcher = null;
                    }

                    if (MsgController != null)
                    {
                        MsgController.Dispose();
                        MsgController = null;
                    }
                }

                _disposed = true;
            }
        }
    }
}
