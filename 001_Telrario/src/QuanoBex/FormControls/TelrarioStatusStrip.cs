using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Telrario.RemoteServices.DataContracts;
using QuanoBex.Model;
using QuanoBex.Model.TrayEventArgs;
using QuanoBex.Util;
using Telrario.Common.Utilities;
using QuanoBex.Model.ServiceCommClient.RemoteEventArgs;

namespace QuanoBex.FormControls
{
    public partial class TelrarioStatusStrip : StatusStrip
    {
        private TrayController _controller;

        private ITelrarioDirectoryProvider _directoryProvider;

        private delegate void UpdateTeamServerDelegate(TeamServerStatus teamServerStatus, string errorMessage);

        private delegate void UpdateSensorsLabelDelegate(string message, Bitmap statusImage);

        #region Constructor

        public TelrarioStatusStrip()
        {
            InitializeComponent();

            this.ToggleLoadingBar(false);
            this.progressSetup.Style = ProgressBarStyle.Marquee;
        }

        internal void Initialize(TrayController controller, ITelrarioDirectoryProvider directoryProvider)
        {
            _controller = controller;

            this._directoryProvider = directoryProvider;

            this._controller.AgentState.OnServiceStatusChanged += AgentState_OnServiceStatusChanged;
            this._controller.AgentState.OnConnectionStatusChanged += AgentState_OnConnectionStatusChanged;
            this._controller.AgentState.OnTelrarioHealthChanged += AgentState_OnTelrarioHealthChanged;
            this._controller.AgentState.OnIISFullAppStatusChanged += AgentState_OnIISFullAppStatusChanged;
            this._controller.AgentState.OnServiceSensorStatusChanged += AgentState_OnServiceSensorStatusChanged;
            this._controller.AgentState.OnIISExpressAppStatusChanged += AgentState_OnIISExpressAppStatusChanged;
            this._controller.MsgController.OnRemoteStatusReceived += this.MsgController_OnRemoteStatusReceived;

            this.UpdateTeamServerStatus(controller.MsgController.GetTeamServerStatus(), string.Empty);
            this.UpdateServiceStatus();
            this.UpdateIISFullLabel();
            this.UpdateIISExpressLabel();
        }

        #endregion

        #region Sensor State and associated indicator logic
        private void MsgController_OnRemoteStatusReceived(object sender, StatusEventArgs e)
        {
            this.UpdateServiceStatus();
        }

        private void AgentState_OnIISExpressAppStatusChanged(object sender, IISExpressAppStatusChangedEventArgs e)
        {
            this.UpdateIISExpressLabel();
        }

        private void AgentState_OnIISFullAppStatusChanged(object sender, AppStatusChangedEventArgs e)
        {
            this.UpdateIISFullLabel();
        }

        private void AgentState_OnServiceSensorStatusChanged(object sender, ServiceSensorStatusChangedEventArgs e)
        {
            this.UpdateIISFullLabel();
            this.UpdateIISExpressLabel();
        }

        private void UpdateIISExpressLabel()
        {
            // Report IIS Express as not installed if it isn't present.
            if (!_controller.HostState.IISExpressPresent)
            {
                this.UpdateIISExpressSensorsLabel(QuanoBexResources.IISExpressStatus_NotInstalled, QuanoBexResources.status_gray);
                return;
            }
            if (this._controller.AgentState.ServiceSensorStatus == SensorStatus.Stopped)
            {
                this.UpdateIISExpressSensorsLabel(QuanoBexResources.IISExpressStatus_NotRunning, QuanoBexResources.status_gray);
                return;
            }
            else if (!this._controller.AgentState.TelrarioEnvVariablesSet)
            {
                this.UpdateIISExpressSensorsLabel(QuanoBexResources.IISExpressStatus_EnvVariablesNotSet, QuanoBexResources.status_red);
                return;
            }
            else if (this._controller.AgentState.ServiceSensorStatus == SensorStatus.Running &&
                this._controller.AgentState.IISExpressAppStatus == TelrarioApplicationStatus.NotLoaded)
            {
                // Inform that the profiler is active but no application was detected
                this.UpdateIISExpressSensorsLabel(QuanoBexResources.IISExpressStatus_NoApplicationsDetected_Profiler, QuanoBexResources.status_yellow);
                return;
            }

            if (this._controller.AgentState.ServiceSensorStatus == SensorStatus.Running &&
                this._controller.AgentState.IISExpressAppStatus == TelrarioApplicationStatus.Analyzing)
            {
                // Show healthy status if the Service is running, all telrario settings are set, the profiler is running and an application is analyzed
                this.UpdateIISExpressSensorsLabel(QuanoBexResources.IISExpressStatus_Healthy, QuanoBexResources.status_green);
            }
        }

        private void UpdateIISFullLabel()
        {
            switch (_controller.AgentState.ServiceSensorStatus)
            {
                case SensorStatus.Stopped:
                case SensorStatus.Running:
                    this.ToggleLoadingBar(false);
                    break;
                case SensorStatus.Starting:
                case SensorStatus.Stopping:
                    this.ToggleLoadingBar(true);
                    break;
            }

            if (this._controller.AgentState.ServiceSensorStatus == SensorStatus.Stopped)
            {
                this.UpdateIISFullSensorsLabel(QuanoBexResources.IISFullStatus_NotRunning, QuanoBexResources.status_gray);
                return;
            }

            if (this._controller.AgentState.ServiceSensorStatus == SensorStatus.Running &&
                this._controller.AgentState.IISFullAppStatus == TelrarioApplicationStatus.NotLoaded)
            {
                this.UpdateIISFullSensorsLabel(QuanoBexResources.IISFullStatus_NoApplicationsDetected, QuanoBexResources.status_yellow);
                return;
            }

            if (this._controller.AgentState.ServiceSensorStatus == SensorStatus.Running &&
                this._controller.AgentState.IISFullAppStatus == TelrarioApplicationStatus.Analyzing)
            {
                this.UpdateIISFullSensorsLabel(QuanoBexResources.IISFullStatus_Healthy, QuanoBexResources.status_green);
            }
        }

        private void AgentState_OnTelrarioHealthChanged(object sender, TelrarioHealthChangedEventArgs e)
        {
            string statusLabelText = String.Empty;

            if (e.Health == TelrarioHealth.NotRunning)
            {
                this.UpdateIISFullSensorsLabel(QuanoBexResources.IISFullStatus_NotRunning, QuanoBexResources.status_gray);

                statusLabelText = "Start an IIS Express site to analyze an application.";

                // Inform that the profiler has no environment variables set
                bool areEnvVarsSet = QuanoBexUtilities.AreTelrarioEnvVarsSet(this._directoryProvider.DataDirectory);

                if (!areEnvVarsSet)
                {
                    statusLabelText += "  Profiling environment variables must be set first.";
                }

                this.UpdateIISExpressSensorsLabel(statusLabelText, QuanoBexResources.status_gray);
            }
        }

        /// <summary>
        /// Handles any necessary updating of the UI status bar in response to a service status change.
        /// </summary>
        private void AgentState_OnServiceStatusChanged(object sender, ServiceStatusChangedEventArgs e)
        {
            this.UpdateServiceStatus();
        }

        /// <summary>
        /// Updates the status of the statusStrip according to the status of the agent service
        /// </summary>
        private void UpdateServiceStatus()
        {
            // This method could be invoked from the thread that processes packets from service,
            // so if asked to update when we're not on the main UI thread, instead run it again after we invoke into the main thread.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(this.UpdateServiceStatus));
                return;
            }

            ServiceStatus serviceStatus = this._controller.AgentState.Service;

            // A running service whose pipe is not yet connected is still starting up.
            if (serviceStatus == ServiceStatus.Running && !this._controller.MsgController.PipeConnected)
            {
                serviceStatus = ServiceStatus.Starting;
            }

            switch (serviceStatus)
            {
                case ServiceStatus.Running:
                {
                    // Show healthy agent service status
                    this.lblTelrarioSvc.Image = QuanoBexResources.status_green;
                    this.lblTelrarioSvc.ToolTipText = QuanoBexResources.ServiceStatus_Running;
                    this.ToggleLoadingBar(false);

                    // Sync the UI status of the TS with the Agent's status of the TS.
                    this.UpdateTeamServerStatus(this._controller.MsgController.GetTeamServerStatus(), string.Empty);
                    break;
                }
                case ServiceStatus.Starting:
                {
                    this.lblTelrarioSvc.Image = QuanoBexResources.status_yellow;
                    this.lblTelrarioSvc.ToolTipText = QuanoBexResources.ServiceStatus_Starting;
                    this.ToggleLoadingBar(true);
                    break;
                }
                case ServiceStatus.Stopping:
                {
                    this.lblTelrarioSvc.Image = QuanoBexResources.status_yellow;
                    this.lblTelrarioSvc.ToolTipText = QuanoBexResources.ServiceStatus_Stopping;
                    this.lblTeamServer.Image = QuanoBexResources.status_gray;
                    this.lblTeamServer.ToolTipText = "Telrario UI";
                    this.UpdateIISFullSensorsLabel(QuanoBexResources.IISFullStatus_NotRunning, QuanoBexResources.status_gray);
                    this.ToggleLoadingBar(true);
                    break;
                }
                case ServiceStatus.Stopped:
                {
                    this.lblTelrarioSvc.Image = QuanoBexResources.status_red;
                    this.lblTelrarioSvc.ToolTipText = QuanoBexResources.ServiceStatus_Stopped;
                    this.ToggleLoadingBar(false);

                    break;
                }
                case ServiceStatus.NotInstalled:
                {
                    this.lblTelrarioSvc.Image = QuanoBexResources.status_red;
                    this.lblTelrarioSvc.ToolTipText = QuanoBexResources.ServiceStatus_NotInstalled;
                    this.ToggleLoadingBar(false);
                    this.DisplayIISFullError(QuanoBexResources.Error_ServiceNotInstalled);
                }
                break;
            }
        }

        /// <summary>
        /// Updates the status of the TeamServer according to ConnectEventArgs
        /// </summary>
        private void AgentState_OnConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            this.UpdateTeamServerStatus(e.ConnectionStatus.TeamServerStatus, e.ConnectionStatus.ErrorMessage);
        }

        /// <summary>
        /// Updates the status of the statusStrip according to the status of the TeamServer
        /// </summary>
        private void UpdateTeamServerStatus(TeamServerStatus teamServerStatus, string errorMessage)
        {
            // This method could be invoked from the thread that processes connect status events,
            // so if asked to update when we're not on the main UI thread, instead run it again after we invoke into the main thread.
            if (InvokeRequired)
            {
                BeginInvoke(new UpdateTeamServerDelegate(this.UpdateTeamServerStatus), teamServerStatus, errorMessage);
                return;
            }

            if (teamServerStatus == TeamServerStatus.Connected)
            {
                lblTeamServer.Image = QuanoBexResources.status_green;
                if (!String.IsNullOrEmpty(_controller.AgentState.TeamServerHost))
                {
                    lblTeamServer.ToolTipText = String.Format("{0} ({1})", QuanoBexResources.TeamServerStatus_Connected, _controller.AgentState.TeamServerHost);
                }
                else
                {
                    lblTeamServer.ToolTipText = QuanoBexResources.TeamServerStatus_Connected;
                }
            }
            else if (teamServerStatus == TeamServerStatus.Disconnected)
            {
                lblTeamServer.Image = QuanoBexResources.status_red;
                lblTeamServer.ToolTipText = QuanoBexResources.TeamServerStatus_Disconnected;

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    lblTeamServer.ToolTipText = (lblTeamServer.ToolTipText + " - " + errorMessage);
                }
            }
            else if (teamServerStatus == TeamServerStatus.Unknown)
            {
                lblTeamServer.Image = QuanoBexResources.status_gray;
            }
        }
        #endregion

        #region TrayController and status bar communication

        private void DisplayIISFullError(string errorMessage)
        {
            UpdateIISFullSensorsLabel(errorMessage, QuanoBexResources.status_red);
        }

        /// <summary>
        /// Toggles the setup bar within the status strip
        /// </summary>
        /// <param name="displayProgressBar">true to display process bar, false to hide the process bar</param>
        private void ToggleLoadingBar(bool displayProgressBar)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<Boolean>(this.ToggleLoadingBar), displayProgressBar);
                return;
            }

            this.progressSetup.Visible = displayProgressBar;
            if (!displayProgressBar)
            {
                this.progressSetup.Value = 0;
            }
        }

        /// <summary>
        /// Update the IISFull Sensors Label on the status strip
        /// </summary>
        /// <param name="message">The message that should accompany the label</param>
        /// <param name="statusImage">The image that should be set as the label state</param>
        public void UpdateIISFullSensorsLabel(string message, Bitmap statusImage)
        {

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new UpdateSensorsLabelDelegate(this.UpdateIISFullSensorsLabel), message, statusImage);
                return;
            }

            this.lblIISFullSensors.ToolTipText = message;
            this.lblIISFullSensors.Image = statusImage;

        }

        /// <summary>
        /// Update the IISExpress Sensors Label on the status strip
        /// </summary>
        /// <param name="message">The message that should accompany the label</param>
        /// <param name="statusImage">The image that should be set as the label state</param>
        public void UpdateIISExpressSensorsLabel(string message, Bitmap statusImage)
        {

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new UpdateSensorsLabelDelegate(this.UpdateIISExpressSensorsLabel), message, statusImage);
                return;
            }

            this.lblIISExpressSensors.ToolTipText = message;
            this.lblIISExpressSensors.Image = statusImage;

        }

        #endregion
    }
}
