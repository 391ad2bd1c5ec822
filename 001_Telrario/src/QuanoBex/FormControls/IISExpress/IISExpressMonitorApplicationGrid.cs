/*
 * A Windows Forms control that lists the IIS Express applications reported by the tray controller,
 * and lets the user set or remove the per-user profiling environment variables. Initialize must be
 * called before the control is used, because the panel refresh and the button handler read the
 * controller and the directory provider it stores. Application lists come in through a
 * message-controller event and may arrive off the UI thread. They are marshalled to the UI thread
 * and merged into a binding list keyed by physical path, after which the controller's agent state
 * records whether any listed application has an agent attached. The toggle button writes or clears
 * the variables on a background task, then re-reads their real state to refresh the panel on the
 * UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using Telrario.RemoteServices.DataContracts;
using Telrario.Common.SensorsMessages;
using QuanoBex.Model.ServiceCommClient.RemoteEventArgs;
using QuanoBex.Properties;
using System.Threading.Tasks;
using System.Drawing;
using QuanoBex.Util;
using Telrario.Common.Utilities;
using QuanoBex.Model;


namespace QuanoBex.FormControls.IISExpress
{
    public partial class IISExpressMonitorApplicationGrid : UserControl
    {
        
        /// <summary>
        /// Help text shown while the variables are absent; the designer also uses it as the label's
        /// starting text.
        /// </summary>
        private const string _envVariablesNotSetText_ProfilerMode = "Please set profiling environment variables to enable IIS Express in Profiler mode.";
        private const string _envVariablesAlreadySetText_ProfilerMode = "Remove profiling environment variables to disable IIS Express analysis";

        /// <summary>
        /// Rows bound to the grid; a row's fields are changed in place, so the grid shows the same
        /// objects that UpdateApps edits.
        /// </summary>
        private readonly BindingList<TrayApplication> _apps = new BindingList<TrayApplication>();
        /// <summary>
        /// Physical paths of the rows in _apps, kept in step with it: both are cleared together and
        /// appended together in AddApp.
        /// </summary>
        private readonly List<string> _appPaths = new List<string>();
        /// <summary>
        /// Captured after the grid is built, so that CellFormatting can restore the normal text
        /// colour for healthy applications.
        /// </summary>
        private readonly Color _defaultColor;
        private TrayController _controller;
        private ITelrarioDirectoryProvider _directoryProvider;

        public IISExpressMonitorApplicationGrid()
        {
            InitializeComponent();
            InitializeApplicationDataGridView();
            // AutoGenerateColumns is false, so binding uses only the four columns just added, each
            // matched by DataPropertyName.
            dgvApplications.DataSource = _apps;

            _defaultColor = dgvApplications.DefaultCellStyle.ForeColor;
        }

        private OpenLinkHandler _openLinkHandler;
        /// <summary>
        /// Each call stores the directory provider and link handler, and refreshes the profiler
        /// panel from the current environment-variable state.
        /// </summary>
        internal void Initialize(TrayController controller, ITelrarioDirectoryProvider directoryProvider, OpenLinkHandler openLinkHandler)
        {
            _directoryProvider = directoryProvider;
            if(this._controller != controller){ // Check if already had been set indicates that this has already been founded
                this._controller = controller;
                // The grid subscribes only when the host reports IIS Express; otherwise it
                // receives no lists and stays empty.
                if(_controller.HostState.IISExpressPresent) {
                    _controller.MsgController.OnReceivedExpressApplications += MsgController_OnReceivedApplications;
                }
            }
            _openLinkHandler = openLinkHandler;
            UpdateProfilerModePanel();
        }

        /// <summary>
        /// Columns are added with the agent icon first, so the application name sits at cell index
        /// 1, which CellFormatting relies on when setting tooltips.
        /// </summary>
        private void InitializeApplicationDataGridView()
        {
            dgvApplications.AutoGenerateColumns = false;
            dgvApplications.BorderStyle = BorderStyle.None;

            DataGridViewTextBoxColumn appNameColumn = new DataGridViewTextBoxColumn();
            appNameColumn.HeaderText = QuanoBexResources.AppGridView_AppHeader;
            appNameColumn.Name = "colAppName";
            appNameColumn.DataPropertyName = "ApplicationName";
            appNameColumn.Width = 275;
            appNameColumn.Frozen = false;
            appNameColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

            DataGridViewImageColumn agentAttachedColumn = new DataGridViewImageColumn();
            agentAttachedColumn.HeaderText = string.Empty;
            agentAttachedColumn.Name = "colAgentAttached";
            agentAttachedColumn.DataPropertyName = "AgentAttached";
            agentAttachedColumn.Width = 24;
            agentAttachedColumn.Frozen = false;
            agentAttachedColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

            DataGridViewTextBoxColumn urlCountColumn = new DataGridViewTextBoxColumn();
            urlCountColumn.HeaderText = QuanoBexResources.AppGridView_UrlHeader;
            urlCountColumn.Name = "colUrlCount";
            urlCountColumn.DataPropertyName = "UrlsAnalyzed";
            urlCountColumn.Width = 45;
            urlCountColumn.Frozen = false;
            urlCountColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            urlCountColumn.SortMode = DataGridViewColumnSortMode.NotSortable;

            DataGridViewTextBoxColumn lastActivityColumn = new DataGridViewTextBoxColumn();
            lastActivityColumn.HeaderText = QuanoBexResources.AppGridView_LastActivityHeader;
            lastActivityColumn.Name = "colLastActivity";
            lastActivityColumn.DataPropertyName = "LastActivity";
            lastActivityColumn.Width = 125;
            lastActivityColumn.Frozen = false;
            lastActivityColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            // Only the display is formatted this way; CellFormatting blanks DateTime.MinValue
            // before this format applies.
            lastActivityColumn.DefaultCellStyle.Format = "MM/dd/yyyy HH:mm:ss";

            dgvApplications.Columns.Add(agentAttachedColumn);
            dgvApplications.Columns.Add(appNameColumn);
            dgvApplications.Columns.Add(urlCountColumn);
            dgvApplications.Columns.Add(lastActivityColumn);
        }
        /// <summary>
        /// The event can be raised off the UI thread; PopulateApplications handles the switch.
        /// </summary>
        private void MsgController_OnReceivedApplications(object sender, ApplicationsEventArgs e)
        {
            PopulateApplications(e.Applications);
        }

        private void PopulateApplications(List<TrayApplication> applications)
        {
            if (dgvApplications.InvokeRequired)
            {
                // Re-posts the same call to the grid's UI thread and returns, so the code below
                // only ever runs on that thread.
                dgvApplications.BeginInvoke(new System.Action<List<TrayApplication>>(this.PopulateApplications), new object[] { applications });
                return;
            }

            // Three cases. A longer list updates the listed rows and appends entries whose
            // physical path is not yet listed. A list of equal length updates rows in place by
            // path. A shorter list, or one missing a listed path, rebuilds the grid from scratch.
            var appRemoved = _appPaths.Exists(path => !applications.Exists(app => app.PhysicalPath == path));
            // Example: rows A and B are listed and A, B, C arrive, so A and B are updated and C is
            // appended. If A and C arrive, B is missing and the grid is rebuilt; the same happens
            // for an equal-length list that swaps a path.
            if (applications.Count > _apps.Count && !appRemoved)
            {
                // The number applications provided is greater than those listed in _apps
                UpdateApps(applications);
                AddApp(applications);
            }
            else if (applications.Count >= _apps.Count && !appRemoved)
            {
                UpdateApps(applications);
            }
            else
            {
                // Both lists are cleared together to keep the path list matching the rows.
                _apps.Clear(); _appPaths.Clear();
                AddApp(applications);
            }

            // Runs after every merge, so the shared agent state follows the rows now shown; an
            // empty list gives false.
            _controller.AgentState.IISExpressAppsBeingAnalyzed = DoesAnyApplicationHaveAgentAttached();
        }

        private void UpdateApps(List<TrayApplication> applications)
        {
            // Only the agent flag, URL count and last activity are copied; name, path and status
            // keep the values they had when the row was added.
            foreach (var app in _apps)
            {
                // Rows are paired with incoming entries by physical path, the key AddApp lists
                // them by. The caller checks that every listed path is in the incoming list.
                TrayApplication newApp = applications.Find(a => a.PhysicalPath == app.PhysicalPath);

                if (app.AgentAttached != newApp.AgentAttached)
                    app.AgentAttached = newApp.AgentAttached;

                if (app.UrlsAnalyzed != newApp.UrlsAnalyzed)
                    app.UrlsAnalyzed = newApp.UrlsAnalyzed;

                if (app.LastActivity != newApp.LastActivity)
                    app.LastActivity = newApp.LastActivity;
            }
        }

        /// <summary>
        /// Skips paths already shown and also repeats within the incoming list, where the first
        /// entry with a path wins.
        /// </summary>
        private void AddApp(List<TrayApplication> applications)
        {
            foreach (var app in applications)
            {
                if (!_appPaths.Contains(app.PhysicalPath))
                {
                    _apps.Add(app);
                    _appPaths.Add(app.PhysicalPath);
                }
            }
        }

        private bool DoesAnyApplicationHaveAgentAttached()
        {
            foreach (var app in this._apps)
            {
                if (app.AgentAttached)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Update the panel displaying the profiler options.
        /// </summary>
        private void UpdateProfilerModePanel()
        {
            // Layout is suspended so that the label, button text and tag change as one update.
            this.SuspendLayout();

            // The state is re-read from the environment each time rather than trusted, so the
            // panel shows what is really set.
            _controller.AgentState.TelrarioEnvVariablesSet = QuanoBexUtilities.AreTelrarioEnvVarsSet(_directoryProvider.DataDirectory);

            pnlProfilerMode.Visible = true;
            bool recordedEnvVariablesStatus = _controller.AgentState.TelrarioEnvVariablesSet;
            if (recordedEnvVariablesStatus)
            {
                lblProfilerModeHelp.Text = _envVariablesAlreadySetText_ProfilerMode;
                // The Tag holds the action the next click will take: false means remove, true
                // means set.
                btnToggleEnvVariables.Tag = false;
                btnToggleEnvVariables.Text = "Remove Environment Variables";
            }
            else
            {
                btnToggleEnvVariables.Tag = true;
                lblProfilerModeHelp.Text = _envVariablesNotSetText_ProfilerMode;
                btnToggleEnvVariables.Text = "Set Environment Variables";
            }
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Format column values for the application grid view.
        /// </summary>
        private void dgvApplications_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            int index;
            // The grid raises this event for every cell it paints; each branch matches one column
            // by the name given in InitializeApplicationDataGridView.
            if (dgvApplications.Columns[e.ColumnIndex].Name == "colAgentAttached")
            {
                if (e.Value != null)
                {
                    // The bound bool is swapped for one of two images; a null value is left for
                    // the grid to show as it is.
                    bool agentAttached = (bool)e.Value;
                    if (agentAttached == true)
                    {
                        e.Value = QuanoBexResources.telrario_sensor_30;
                    }
                    else
                    {
                        e.Value = QuanoBexResources.telrario_sensor_invis_30;
                    }
                }
            }
            else if (dgvApplications.Columns[e.ColumnIndex].Name == "colLastActivity")
            {
                if (e.Value != null)
                {
                    // DateTime.MinValue marks an application with no recorded activity, which is
                    // shown as an empty cell.
                    if ((DateTime)e.Value == DateTime.MinValue)
                        e.Value = string.Empty;
                }
            }
            else if (dgvApplications.Columns[e.ColumnIndex].Name == "colAppName")
            {
                TrayApplication app = null;
                // The row's application is found by matching its displayed name; if two rows share
                // a name, the first one is used.
                for (index = 0; index < _apps.Count; index++)
                {
                    if (e.Value as string == _apps[index].ApplicationName)
                    {
                        break;
                    }
                }
                if (index < _apps.Count)
                {
                    app = _apps[index];
                }

                if (app != null)
                {
                    // Archived is grey, ShouldBeAnalyzed and Found use the default colour, and any
                    // other status is dark red.
                    if (app.Status == ApplicationStatus.Archived)
                    {
                        e.CellStyle.ForeColor = System.Drawing.Color.DarkGray;
                    }
                    else if ((app.Status == ApplicationStatus.ShouldBeAnalyzed) || (app.Status == ApplicationStatus.Found))
                    {
                        e.CellStyle.ForeColor = this._defaultColor;
                    }
                    else
                    {
                        e.CellStyle.ForeColor = System.Drawing.Color.DarkRed;
                    }

                    // Cells[1] is the name column, so the status message appears as that cell's
                    // tooltip.
                    this.dgvApplications.Rows[e.RowIndex].Cells[1].ToolTipText = TrayApplication.GetApplicationMessageForStatus(app.Status);
                }
            }
        }

        /// <summary>
        /// Handles cell selection.
        /// </summary>
        private void dgvApplications_SelectionChanged(object sender, EventArgs e)
        {
            // Clearing every selection keeps the grid as a read-only display with no highlighted
            // row.
            dgvApplications.ClearSelection();
        }

        /// <summary>
        /// Handles the link to documentation.
        /// </summary>
        private void lnkProfilingModeMoreInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _openLinkHandler.OpenLink("https://docs.vendor.example/en/iis-express.html");
        }

        /// <summary>
        /// Handles the Set/Remove button being clicked.
        /// </summary>
        private void btnToggleEnvVariables_Click(object sender, EventArgs e)
        {
            // Gather any setup details needed from our windows form.
            bool setVars = (bool)btnToggleEnvVariables.Tag;

            // Update our cursor and disable the button.
            Cursor = System.Windows.Forms.Cursors.WaitCursor;
            // Disabling the button stops a second click from starting another task before the
            // panel refresh enables it again.
            btnToggleEnvVariables.Enabled = false;

            // Kick off the operation.
            if (setVars)
            {
                // Writing with EnvironmentVariableTarget.User stores the variable for the user
                // rather than for this process, and such writes can be slow, so they run off the
                // UI thread.
                Task.Factory.StartNew(() =>
                {
                    // Set the environment variables.
                    Environment.SetEnvironmentVariable("COR_PROFILER", "{EFEB8EE0-6D39-4347-A5FE-4D0C88BC5BC1}", EnvironmentVariableTarget.User);
                    Environment.SetEnvironmentVariable("Cor_Enable_Profiling", "0x1", EnvironmentVariableTarget.User);
                    Environment.SetEnvironmentVariable("TELRARIO_INSTALL_DIRECTORY", _directoryProvider.InstallDirectoryService, EnvironmentVariableTarget.User);
                    Environment.SetEnvironmentVariable("TELRARIO_DATA_DIRECTORY", _directoryProvider.DataDirectory, EnvironmentVariableTarget.User);
                    Environment.SetEnvironmentVariable("TELRARIO_IIS_ONLY", "true", EnvironmentVariableTarget.User);
                })
                .ContinueWith((t) =>
                {
                    // Update the UI.
                    Invoke(new Action(refreshPanelView));
                });
            }
            else
            {
                Task.Factory.StartNew(() =>
                {
                    // Remove the environment variables.
                    Environment.SetEnvironmentVariable("COR_PROFILER", null, EnvironmentVariableTarget.User);
                    Environment.SetEnvironmentVariable("Cor_Enable_Profiling", null, EnvironmentVariableTarget.User);
                    Environment.SetEnvironmentVariable("TELRARIO_INSTALL_DIRECTORY", null, EnvironmentVariableTarget.User);
                    Environment.SetEnvironmentVariable("TELRARIO_DATA_DIRECTORY", null, EnvironmentVariableTarget.User);
                    Environment.SetEnvironmentVariable("TELRARIO_IIS_ONLY", null, EnvironmentVariableTarget.User);
                })
                .ContinueWith((t) =>
                {
                    // Update the UI.
                    Invoke(new Action(refreshPanelView));
                });
            }

            // The continuations run whether or not the task failed. This local function re-reads
            // the actual variable state via UpdateProfilerModePanel, then restores the cursor and
            // the button.
            void refreshPanelView()
            {
                UpdateProfilerModePanel();

                this.Cursor = System.Windows.Forms.Cursors.Default;
                btnToggleEnvVariables.Enabled = true;
            }

        }


        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Removing the handler stops the controller's event from holding a reference to this
            // control and from posting updates to a disposed grid; removing a handler that was
            // never added does nothing.
            if (disposing && (_controller != null))
            {
                _controller.MsgController.OnReceivedExpressApplications -= MsgController_OnReceivedApplications;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            dgvApplications = new System.Windows.Forms.DataGridView();
            btnToggleEnvVariables = new System.Windows.Forms.Button();
            lblProfilerModeHelp = new System.Windows.Forms.Label();
            pnlProfilerMode = new System.Windows.Forms.Panel();
            lnkProfilingModeMoreInfo = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)dgvApplications).BeginInit();
            pnlProfilerMode.SuspendLayout();
            SuspendLayout();
            // 
            // dgvApplications
            // 
            dgvApplications.AllowUserToAddRows = false;
            dgvApplications.AllowUserToDeleteRows = false;
            dgvApplications.AllowUserToResizeRows = false;
            dgvApplications.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvApplications.Dock = DockStyle.Fill;
            dgvApplications.EditMode = DataGridViewEditMode.EditProgrammatically;
            dgvApplications.Location = new System.Drawing.Point(0, 0);
            dgvApplications.MultiSelect = false;
            dgvApplications.Name = "dgvApplications";
            dgvApplications.ReadOnly = true;
            dgvApplications.RowHeadersVisible = false;
            dgvApplications.RowTemplate.ReadOnly = true;
            dgvApplications.ScrollBars = ScrollBars.Vertical;
            dgvApplications.Size = new System.Drawing.Size(513, 365);
            dgvApplications.TabIndex = 1;
            dgvApplications.CellFormatting += dgvApplications_CellFormatting;
            dgvApplications.SelectionChanged += dgvApplications_SelectionChanged;
            // 
            // btnToggleEnvVariables
            // 
            btnToggleEnvVariables.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnToggleEnvVariables.Location = new System.Drawing.Point(13, 27);
            btnToggleEnvVariables.Margin = new Padding(2);
            btnToggleEnvVariables.Name = "btnToggleEnvVariables";
            btnToggleEnvVariables.Size = new System.Drawing.Size(172, 20);
            btnToggleEnvVariables.TabIndex = 0;
            btnToggleEnvVariables.Text = "Set Environment Variables";
            btnToggleEnvVariables.UseVisualStyleBackColor = true;
            btnToggleEnvVariables.Click += btnToggleEnvVariables_Click;
            // 
            // lblProfilerModeHelp
            // 
            lblProfilerModeHelp.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblProfilerModeHelp.AutoEllipsis = true;
            lblProfilerModeHelp.Location = new System.Drawing.Point(10, 6);
            lblProfilerModeHelp.Margin = new Padding(2, 0, 2, 0);
            lblProfilerModeHelp.Name = "lblProfilerModeHelp";
            lblProfilerModeHelp.RightToLeft = RightToLeft.No;
            lblProfilerModeHelp.Size = new System.Drawing.Size(474, 29);
            lblProfilerModeHelp.TabIndex = 1;
            lblProfilerModeHelp.Text = _envVariablesNotSetText_ProfilerMode;
            // 
            // pnlProfilerMode
            // 
            pnlProfilerMode.Controls.Add(btnToggleEnvVariables);
            pnlProfilerMode.Controls.Add(lnkProfilingModeMoreInfo);
            pnlProfilerMode.Controls.Add(lblProfilerModeHelp);
            pnlProfilerMode.Dock = DockStyle.Bottom;
            pnlProfilerMode.Location = new System.Drawing.Point(0, 313);
            pnlProfilerMode.Margin = new Padding(2);
            pnlProfilerMode.Name = "pnlProfilerMode";
            pnlProfilerMode.Size = new System.Drawing.Size(513, 52);
            pnlProfilerMode.TabIndex = 2;
            // 
            // lnkProfilingModeMoreInfo
            // 
            lnkProfilingModeMoreInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            lnkProfilingModeMoreInfo.AutoSize = true;
            lnkProfilingModeMoreInfo.Location = new System.Drawing.Point(411, 34);
            lnkProfilingModeMoreInfo.Margin = new Padding(2, 0, 2, 0);
            lnkProfilingModeMoreInfo.Name = "lnkProfilingModeMoreInfo";
            lnkProfilingModeMoreInfo.Size = new System.Drawing.Size(91, 13);
            lnkProfilingModeMoreInfo.TabIndex = 2;
            lnkProfilingModeMoreInfo.TabStop = true;
            lnkProfilingModeMoreInfo.Text = "Click for more info";
            lnkProfilingModeMoreInfo.LinkClicked += lnkProfilingModeMoreInfo_LinkClicked;
            // 
            // IISExpressMonitorApplicationGrid
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(pnlProfilerMode);
            Controls.Add(dgvApplications);
            Name = "IISExpressMonitorApplicationGrid";
            Size = new System.Drawing.Size(513, 365);
            ((System.ComponentModel.ISupportInitialize)dgvApplications).EndInit();
            pnlProfilerMode.ResumeLayout(false);
            pnlProfilerMode.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        // Declaration of variables added by the designer.
        #region Variable Declarations

        // Variables required by the component designer.
        private IContainer components;

        // Variables within windows forms
        private DataGridView dgvApplications;
        /// <summary>
        /// Docked at the bottom under the grid, holding the help label, the toggle button and the
        /// more-info link.
        /// </summary>
        private Panel pnlProfilerMode;
        private Button btnToggleEnvVariables;
        private Label lblProfilerModeHelp;
        private LinkLabel lnkProfilingModeMoreInfo;

        #endregion
    }
}
