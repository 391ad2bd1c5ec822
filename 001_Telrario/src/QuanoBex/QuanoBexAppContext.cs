/*
 * Builds the tray's objects in dependency order: wrappers feed one directory provider, which the
 * controller and the status window share. Menu items and icon clicks either open the window or end
 * the thread. Controller events arrive on polling threads and are sent to the UI thread through
 * the status form. ExitThreadCore disposes everything before the message loop stops.
 */
using System;
using System.Windows.Forms;
using QuanoBex.FormControls;
using QuanoBex.Logs;
using QuanoBex.Model;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;

namespace QuanoBex
{
    /// <summary>
    /// Runs the tray: the icon with its menu, the status window (made hidden at start) and the
    /// controller that polls the agent service. Exit disposes all of them.
    /// </summary>
    internal class QuanoBexAppContext : ApplicationContext
    {
        private readonly TrayController _trayController;
        private readonly TelrarioStatusForm _statusForm;
        private readonly QuanoBexContextMenu _contextMenu;
        private readonly TelrarioSystemIcon _systemIcon;

        public QuanoBexAppContext()
        {
            var environmentWrap = new EnvironmentWrap();
            var runtimeUtil = new RuntimeUtil(new ProcessWrap(), environmentWrap);
            // The same provider instance goes to both the controller and the status form, so both
            // resolve directories alike.
            var directoryProvider = new TelrarioDirectoryProvider(environmentWrap, runtimeUtil, new RegistryWrap(runtimeUtil, new EventLogger()), new DirectoryWrap());

            _trayController = new TrayController(directoryProvider);
            // The form is built but not shown here; it appears only through ShowStatus.
            _statusForm = new TelrarioStatusForm(_trayController, directoryProvider, new OpenLinkHandler());

            _contextMenu = new QuanoBexContextMenu();
            _contextMenu.OnShowStatusClicked += (sender, e) => ShowStatus();
            // ExitThread runs ExitThreadCore below.
            _contextMenu.OnExitClicked += (sender, e) => ExitThread();

            _systemIcon = new TelrarioSystemIcon { ContextMenuStrip = _contextMenu };
            // Only a left click opens the window; a right click is left to the context menu.
            _systemIcon.MouseClick += (sender, e) => { if (e.Button == MouseButtons.Left) ShowStatus(); };

            // The agent state and message controller raise their events on polling threads.
            _trayController.AgentState.OnTelrarioHealthChanged += (sender, e) => OnUiThread(() => _systemIcon.UpdateIcon(e.Health));
            // The notification type is cast straight to ToolTipIcon, so its numeric values must
            // match that enum's values.
            _trayController.MsgController.OnNotificationMessageReceived += (sender, e) => OnUiThread(() =>
                _systemIcon.ShowNotification(e.NotificationMessage.Message, e.NotificationMessage.Timeout, (ToolTipIcon)e.NotificationMessage.NotificationType));
            _trayController.MsgController.OnCloseTrayMessageReceived += (sender, e) => OnUiThread(ExitThread);
        }

        /// <summary>
        /// The status form is the marshalling target because its constructor has already created
        /// its handles; BeginInvoke queues the action and does not wait.
        /// </summary>
        private void OnUiThread(Action action)
        {
            if (_statusForm.InvokeRequired) _statusForm.BeginInvoke(action);
            else action();
        }

        private void ShowStatus()
        {
            _statusForm.Show();
            // Restores a minimized window before Activate brings it to the front.
            _statusForm.WindowState = FormWindowState.Normal;
            _statusForm.Activate();
        }

        protected override void ExitThreadCore()
        {
            // Disposal runs before base.ExitThreadCore stops the message loop; the controller is
            // disposed last, after the icon and form that its events update.
            _systemIcon.Dispose();
            _contextMenu.Dispose();
            _statusForm.Dispose();
            _trayController.Dispose();
            base.ExitThreadCore();
        }
    }
}
