/*
 * Shows the agent's current status as a header, a description and an optional action button.
 * Initialize subscribes to state-change events on the controller, and every one of those handlers
 * simply calls UpdateState. UpdateState first lets UpdateErrorState show any core error; otherwise
 * it maps the service status to header colour, text, description and button target. Label and
 * button updates called off the control's thread are marshalled with BeginInvoke. The chosen
 * button target is stored so the click handler knows whether to start the service or open the
 * server URL. Tab switches and console messages are requested from the host through events, and
 * the designer's Dispose removes the subscriptions.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QuanoBex.Model;
using Telrario.RemoteServices.DataContracts;
using Telrario.RemoteServices.DataContracts.Messages;
using QuanoBex.Model.ServiceCommClient.RemoteEventArgs;
using QuanoBex.Model.TrayEventArgs;
using QuanoBex.Util;

namespace QuanoBex.FormControls
{
    public partial class ActionPanel: UserControl
    {
        /// <summary>
        /// Raised with a null sender for error types that UpdateErrorState does not display on the
        /// panel; nothing happens when there are no subscribers.
        /// </summary>
        public event EventHandler<ConsoleMessageEventArgs> OnWriteConsoleMessage;
        /// <summary>
        /// Raised with a null sender to ask the host to switch tabs: index 0 for stopped and error
        /// states, 1 for running.
        /// </summary>
        public event EventHandler<ChangeActiveTabEventArgs> OnChangeActiveTab;

        /// <summary>
        /// Set only by ChangeActionButtonState; btnAction_Click reads it so a click does whatever
        /// the panel last showed.
        /// </summary>
        private ActionButtonTarget _buttonTarget;
        /// <summary>
        /// Captured from the designer's button colour before any change, and used as the normal
        /// (non-error) header colour.
        /// </summary>
        private readonly Color _controlTextColor;
        private TrayController _controller;
        private OpenLinkHandler _openLinkHandler;

        /// <summary>
        /// _controller is still null here, so only placeholder loading text is shown; real state
        /// appears once Initialize runs.
        /// </summary>
        public ActionPanel()
        {
            InitializeComponent();

            _controlTextColor                  = btnAction.ForeColor;
            // Environment.NewLine is passed as the format argument so the resource text can
            // contain a line break.
            labelStatusDescription.Text        = string.Format(QuanoBexResources.ActionLoadDesc, Environment.NewLine);
            labelStatusHeader.Text             = QuanoBexResources.ActionLoadHeader;
            btnAction.Visible                  = false;
            btnAction.Enabled                  = false;
        }

        /// <summary>
        /// Must be called before any state event can fire, because UpdateState and both click
        /// handlers dereference _controller.
        /// </summary>
        internal void Initialize(TrayController controller, OpenLinkHandler openLinkHandler)
        {
            _controller = controller;
            _controller.AgentState.OnServiceStatusChanged      += AgentState_OnServiceStatusChanged;
            _controller.AgentState.OnConnectionStatusChanged   += AgentState_OnConnectionStatusChanged;
            _controller.AgentState.OnCoreErrorChanged          += AgentState_OnCoreErrorChanged;
            _controller.AgentState.OnServiceSensorStatusChanged += AgentState_OnServiceSensorStatusChanged;
            _controller.MsgController.OnConfigSettingsReceived += MessageController_OnConfigSettingsReceived;
            _controller.AgentState.OnIISFullAppStatusChanged      += AgentState_OnAppStatusChanged;
            _controller.AgentState.OnTelrarioHealthChanged     += AgentState_OnTelrarioHealthChanged;
            _openLinkHandler                                   = openLinkHandler;

            // Refreshes right away so the panel reflects the current state instead of waiting for
            // the first change event.
            UpdateState();
        }

        #region Delegate Handlers

        private void AgentState_OnConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            UpdateState();
        }

        private void AgentState_OnTelrarioHealthChanged(object sender, TelrarioHealthChangedEventArgs e)
        {
            UpdateState();
        }

        #endregion

        #region Private Functions

        private void ChangeTab(int tabIndex)
        {
            if (OnChangeActiveTab != null) OnChangeActiveTab(null, new ChangeActiveTabEventArgs(tabIndex));
        }

        private void WriteToConsole(string msg)
        {
            if (OnWriteConsoleMessage != null) OnWriteConsoleMessage(null, new ConsoleMessageEventArgs(msg));
        }

        /// <summary>
        /// Shorthand for the normal text colour with the action button hidden.
        /// </summary>
        private void UpdateActionTabContent(string statusText, string descriptionText)
        {
            UpdateActionTabContent(_controlTextColor, statusText, descriptionText, ActionButtonTarget.None);
        }

        private void UpdateActionTabContent(Color textColor, string statusText, string descriptionText)
        {
            UpdateActionTabContent(textColor, statusText, descriptionText, ActionButtonTarget.None);
        }

        /// <summary>
        /// When called off the control's thread, the same call is queued on the UI thread with
        /// BeginInvoke and the method returns at once. The labels are then updated later, and the
        /// control's handle must already exist.
        /// </summary>
        private void UpdateActionTabContent(Color textColor, string statusText, string descriptionText, ActionButtonTarget buttonTarget)
        {
            if (InvokeRequired) BeginInvoke(new UpdateActionTabContentDelegate(UpdateActionTabContent), textColor, statusText, descriptionText, buttonTarget);
            else
            {
                labelStatusHeader.ForeColor = textColor;
                labelStatusHeader.Text      = statusText;
                labelStatusDescription.Text = descriptionText;
                ChangeActionButtonState(buttonTarget);
            }
        }

        /// <summary>
        /// Runs only on the UI thread, reached through UpdateActionTabContent's else branch.
        /// </summary>
        private void ChangeActionButtonState(ActionButtonTarget buttonTarget)
        {
            _buttonTarget = buttonTarget;
            switch (buttonTarget)
            {
                case ActionButtonTarget.StartAgentService:
                    btnAction.Text    = QuanoBexResources.ActionStoppedBtnText;
                    btnAction.Enabled = true;
                    btnAction.Visible = true;
                    break;
                case ActionButtonTarget.ViewResults:
                    btnAction.Text    = "View Results";
                    btnAction.Enabled = true;
                    btnAction.Visible = true;
                    break;
                case ActionButtonTarget.DownloadAgent:
                    btnAction.Text    = "Download Installer";
                    btnAction.Enabled = true;
                    btnAction.Visible = true;
                    break;
                // Covers None and any other value: the button is hidden and disabled, and its Text
                // is cleared.
                default:
                    btnAction.Text    = string.Empty;
                    btnAction.Enabled = false;
                    btnAction.Visible = false;
                    break;
            }
        }

        private void MessageController_OnConfigSettingsReceived(object sender, ConfigSettingsEventArgs e)
        {
            EnableConfigButton();
        }

        /// <summary>
        /// Uses the same marshalling pattern as UpdateActionTabContent. The button starts disabled
        /// in the designer and is enabled only after config settings arrive.
        /// </summary>
        private void EnableConfigButton()
        {
            if (InvokeRequired) BeginInvoke(new Action(EnableConfigButton));
            else btnConfig.Enabled = true;
        }

        private void btnConfig_Click(object sender, EventArgs e)
        {
            _openLinkHandler.OpenFolder(_controller.AgentState.TelrarioDataDirectory);
        }

        /// <summary>
        /// Target None does nothing. ViewResults and DownloadAgent both open the same
        /// TeamServerUrl.
        /// </summary>
        private void btnAction_Click(object sender, EventArgs e)
        {
            switch (_buttonTarget)
            {
                case ActionButtonTarget.StartAgentService:
                    TrayServiceControl.StartAgentService();
                    break;
                case ActionButtonTarget.ViewResults:
                case ActionButtonTarget.DownloadAgent:
                    _openLinkHandler.OpenLink(_controller.AgentState.TeamServerUrl);
                    break;
            }
        }

        #endregion
        #region Agent State

        private void AgentState_OnServiceSensorStatusChanged(object sender, ServiceSensorStatusChangedEventArgs e)
        {
            UpdateState();
        }

        private void AgentState_OnServiceStatusChanged(object sender, ServiceStatusChangedEventArgs e)
        {
            UpdateState();
        }

        private void AgentState_OnAppStatusChanged(object sender, AppStatusChangedEventArgs e)
        {
            UpdateState();
        }

        private void AgentState_OnCoreErrorChanged(object sender, CoreErrorChangedEventArgs e)
        {
            UpdateState();
        }

        /// <summary>
        /// Errors take precedence: when UpdateErrorState returns true, the service status is not
        /// shown. Statuses without a case leave the panel as it was. For example, Running with
        /// IISFullAppStatus NotLoaded gives the normal colour, the good header, no button and tab
        /// 1.
        /// </summary>
        private void UpdateState()
        {
            if (UpdateErrorState()) return;

            switch (_controller.AgentState.Service)
            {
                case ServiceStatus.NotInstalled :
                    UpdateActionTabContent(Color.Red,
                        QuanoBexResources.ActionNotInstalledHeader,
                        QuanoBexResources.ActionNotInstalledDesc
                    );
                    break;
                case ServiceStatus.Starting:
                    // Uses the normal colour and no button; the description depends on whether
                    // full IIS is present on the host.
                    UpdateActionTabContent(
                        QuanoBexResources.ActionStartingHeader,
                        _controller.HostState.IISFullPresent 
                            ? string.Format(QuanoBexResources.ActionStartingDescIIS, Environment.NewLine)
                            : string.Format(QuanoBexResources.ActionStartingDesc, Environment.NewLine)
                    );
                    break;
                case ServiceStatus.Stopping:
                    UpdateActionTabContent(
                        QuanoBexResources.ActionStoppingHeader,
                        _controller.HostState.IISFullPresent 
                            ? string.Format(QuanoBexResources.ActionStoppingDescIIS, Environment.NewLine)
                            : string.Format(QuanoBexResources.ActionStoppingDesc, Environment.NewLine)
                    );
                    break;
                case ServiceStatus.Stopped:
                    UpdateActionTabContent(Color.Red,
                        QuanoBexResources.ActionStoppedHeader,
                        QuanoBexResources.ActionStoppedDesc,
                        ActionButtonTarget.StartAgentService
                    );
                    // ChangeTab is not marshalled, so the tab event is raised synchronously on the
                    // thread that called UpdateState, while the label update may still be queued.
                    ChangeTab(0);
                    break;
                // While the service runs, the button appears only if an IIS app is analyzed;
                // otherwise the panel shows no action.
                case ServiceStatus.Running:
                    UpdateActionTabContent(_controlTextColor,
                        QuanoBexResources.ActionGoodHeader,
                        QuanoBexResources.ActionGoodDesc, 
                        _controller.AgentState.IISFullAppStatus == TelrarioApplicationStatus.NotLoaded
                            ? ActionButtonTarget.None 
                            : ActionButtonTarget.ViewResults
                    );
                    ChangeTab(1);
                    break;
            }
        }

        #endregion

        private delegate void UpdateActionTabContentDelegate(
            Color textColor, 
            string statusText, 
            string descriptionText,
            ActionButtonTarget buttonTarget);

        #region Private Handlers

        /// <summary>
        /// Returns false when there is no error, or when an HTTP error occurs while the server
        /// status is Unknown. Otherwise it returns true, including in the default branch, which
        /// only writes to the console. In that case UpdateState skips the status display and the
        /// panel keeps its previous content.
        /// </summary>
        private bool UpdateErrorState()
        {
            string errorMsg;
            var    errorType = _controller.AgentState.Error.ErrorType;
            if (errorType == CoreErrorType.None) return false;

            // An HTTP error while the server connection state is unknown is not shown as an
            // error, so the normal service status is displayed instead.
            if (_controller.AgentState.Error.IsHttpError())
            {
                if (_controller.AgentState.Connection.TeamServerStatus == TeamServerStatus.Unknown)
                {
                    return false;
                }
            }

            var err = _controller.AgentState.Error;
            switch (err.ErrorType)
            {
                case CoreErrorType.HTTP_Unauthorized:
                    // The service config path is built from the directory of the running
                    // executable, not from the service's own install location.
                    var pathToServiceConfig = System.IO.Path.GetDirectoryName(Application.ExecutablePath) +
                                              "\\DotnetAgentService.exe.config";

                    // The message puts a line break before the path so the path starts on its own
                    // line in the description label.
                    errorMsg = err.Message + "  Please consider running a new .NET agent installer from Fabrikam or review and fix the authentication credentials in: " + Environment.NewLine + pathToServiceConfig;
                    UpdateActionTabContent(Color.Red,
                        "Authorization Failure",
                        errorMsg,
                        ActionButtonTarget.DownloadAgent
                    );
                    ChangeTab(0);
                    break;
                case CoreErrorType.HTTP_Heartbeat:
                    // The resource's format arguments are the server URL and then the error
                    // message.
                    errorMsg = string.Format(QuanoBexResources.ActionErorHeartbeatDesc,
                        _controller.AgentState.TeamServerUrl, err.Message);

                    // This overload uses no button, so the panel offers no action for a heartbeat
                    // failure.
                    UpdateActionTabContent(Color.Red, "Connection Failure", errorMsg);
                    ChangeTab(0);
                    break;
                case CoreErrorType.AgentDisabled:
                    errorMsg = err.Message;

                    UpdateActionTabContent(Color.Red, "Agent Startup Failure", errorMsg, ActionButtonTarget.None);
                    ChangeTab(0);
                    break;
                case CoreErrorType.StartServiceFailure:
                    errorMsg = err.Message;
                    // A plain substring match on the error text; the extra hint is appended only
                    // when that exact text appears.
                    if (errorMsg.Contains("(401) Unauthorized"))
                    {
                        errorMsg = errorMsg + " Please verify user is not locked and API Key is valid.";
                    }
                    // Offers the Start button so the user can retry starting the service.
                    UpdateActionTabContent(Color.Red, "Agent Startup Failure", errorMsg, ActionButtonTarget.StartAgentService);
                    ChangeTab(0);
                    break;
                default:
                    // Other error types are reported only through OnWriteConsoleMessage, and only
                    // if the host has subscribed.
                    WriteToConsole(err.Message);
                    break;
            }

            return true;
        }

        #endregion
    }
}
