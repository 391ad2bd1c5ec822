using System;
using System.Drawing;
using System.Windows.Forms;
using QuanoBex.Model;
using QuanoBex.Model.ServiceCommClient.RemoteEventArgs;
using QuanoBex.Model.TrayEventArgs;
using QuanoBex.Properties;
using QuanoBex.Util;
using Telrario.Common.Utilities;

namespace QuanoBex.FormControls
{
    /// <summary>
    /// The status window: tab 0 holds the action panel, tab 1 the application grids, with the
    /// console list and the status strip below. Closing it only hides it, so it keeps its console
    /// lines until the tray exits.
    /// </summary>
    internal class TelrarioStatusForm : Form
    {
        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly ListBox _console = new ListBox { Dock = DockStyle.Bottom, Height = 96, HorizontalScrollbar = true, IntegralHeight = false };

        internal TelrarioStatusForm(TrayController controller, ITelrarioDirectoryProvider directoryProvider, OpenLinkHandler openLinkHandler)
        {
            var actionPanel = new ActionPanel { Dock = DockStyle.Fill };
            var applicationGrid = new ApplicationGrid { Dock = DockStyle.Fill };
            var appPoolPanel = new AppPoolPanel { Dock = DockStyle.Fill };
            var expressGrid = new IISExpress.IISExpressMonitorApplicationGrid { Dock = DockStyle.Fill };
            var statusStrip = new TelrarioStatusStrip();

            // IIS Express applications are shown only where IIS Express is installed.
            var applications = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1 };
            applications.Controls.Add(applicationGrid);
            applications.Controls.Add(appPoolPanel);
            if (controller.HostState.IISExpressPresent) applications.Controls.Add(expressGrid);
            applications.RowCount = applications.Controls.Count;
            for (var row = 0; row < applications.RowCount; row++)
            {
                applications.RowStyles.Add(new RowStyle(SizeType.Percent, 100F / applications.RowCount));
            }

            _tabs.TabPages.Add("Status");
            _tabs.TabPages.Add("Applications");
            _tabs.TabPages[0].Controls.Add(actionPanel);
            _tabs.TabPages[1].Controls.Add(applications);
            Controls.Add(_tabs);
            Controls.Add(_console);
            Controls.Add(statusStrip);
            Text = BrandingHelper.Format(QuanoBexResources.ProductName);
            Icon = QuanoBexResources.telrario_sensor;
            Size = Settings.Default.Size.IsEmpty ? new Size(540, 500) : Settings.Default.Size;
            ResizeEnd += (sender, e) => { Settings.Default.Size = Size; Settings.Default.Save(); };

            // The controls marshal to the UI thread only when they have a handle of their own
            // (Mono does not look up the parent chain), so every handle is made before the
            // polling threads can reach them.
            CreateHandles(this);

            actionPanel.OnChangeActiveTab += (sender, e) => OnUiThread(() => _tabs.SelectedIndex = e.NewActiveTab);
            actionPanel.OnWriteConsoleMessage += WriteConsoleMessage;
            controller.MsgController.OnCoreMessageReceived += (sender, e) => WriteConsoleMessage(sender, new ConsoleMessageEventArgs(e.CoreMessage.TimeStamp, e.CoreMessage.Message, null));
            controller.MsgController.OnRemoteStatusReceived += (sender, e) => { if (!e.Connected) WriteConsoleMessage(sender, new ConsoleMessageEventArgs(e.ErrorMessage)); };
            controller.ServiceWatcher.OnServiceStartFailure += (sender, e) => WriteConsoleMessage(sender, new ConsoleMessageEventArgs(e.FailureMessage));

            actionPanel.Initialize(controller, openLinkHandler);
            applicationGrid.Initialize(controller);
            expressGrid.Initialize(controller, directoryProvider, openLinkHandler);
            appPoolPanel.Initialize(controller);
            statusStrip.Initialize(controller, directoryProvider);

            // The first poll may have read the config settings before the panels subscribed.
            controller.MsgController.NeedsInitialization = true;
        }

        private static void CreateHandles(Control control)
        {
            var handle = control.Handle;
            foreach (Control child in control.Controls)
            {
                CreateHandles(child);
            }
        }

        private void OnUiThread(Action action)
        {
            if (InvokeRequired) BeginInvoke(action);
            else action();
        }

        private void WriteConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            OnUiThread(() =>
            {
                _console.Items.Add(e.TimeStamp.ToString("HH:mm:ss") + "  " + e.Message);
                _console.TopIndex = _console.Items.Count - 1;
            });
        }

        /// <summary>
        /// The user's close hides the window; the tray's Exit disposes it.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
