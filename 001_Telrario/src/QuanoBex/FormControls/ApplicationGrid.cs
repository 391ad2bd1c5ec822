/*
 * A WinForms user control lists monitored applications in a grid bound to a sortable list and
 * keeps that list in step with application and app-pool messages from the tray controller's
 * message controller. Initialize must be called after construction to subscribe to those messages,
 * and until then nothing updates the grid. Application messages are merged into the bound list by
 * physical path, after which the grid is sorted by name and the controller's agent state flag is
 * recomputed. App-pool messages recolour the name cells and set their tooltips. Both handlers move
 * their work onto the UI thread with BeginInvoke before touching the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Telrario.Common.SensorsMessages;
using Telrario.RemoteServices.DataContracts;
using QuanoBex.Model;
using QuanoBex.Model.ServiceCommClient.RemoteEventArgs;
using QuanoBex.Util;

namespace QuanoBex.FormControls
{
	public partial class ApplicationGrid : UserControl
	{
		private TrayController _controller;
		/// <summary>
		/// Bound to the grid as its data source, so adding to or clearing this list changes the
		/// rows shown.
		/// </summary>
		private readonly SortableBindingList<TrayApplication> _apps = new SortableBindingList<TrayApplication>();
		/// <summary>
		/// Holds the physical paths of the entries in _apps and must be changed together with it,
		/// because it drives both duplicate skipping and removal detection.
		/// </summary>
		private readonly List<string> _appPaths = new List<string>();
		private readonly Color _defaultColor;
		private DataGridViewTextBoxColumn _colAppName;
		private DataGridView dgvApplications;

		public ApplicationGrid()
		{
			InitializeComponent();
			InitializeApplicationDataGridView();
			dgvApplications.DataSource = _apps;
			// Read after the columns and data source are set up, and later used to restore the
			// normal text colour of a name cell.
			_defaultColor = dgvApplications.DefaultCellStyle.ForeColor;
		}

		internal void Initialize(TrayController controller)
		{
			_controller = controller;
			// Handlers are added here and never removed in this class, so calling Initialize twice
			// would run each update twice.
			_controller.MsgController.OnReceivedApplications += MsgController_OnReceivedApplications;
			_controller.MsgController.OnReceivedAppPools += MsgController_OnReceivedAppPools;
		}

		private void InitializeApplicationDataGridView()
		{
			// With generation off, only the four columns added below appear, whatever properties
			// TrayApplication has.
			dgvApplications.AutoGenerateColumns = false;
			dgvApplications.BorderStyle = BorderStyle.None;
			var ColAgentStatus = new DataGridViewImageColumn();
			var ColUrlCount = new DataGridViewTextBoxColumn();
			var ColLastActivity = new DataGridViewTextBoxColumn();
			// Binds to a bool, which dgvApplications_CellFormatting swaps for an image before
			// display.
			ColAgentStatus.DataPropertyName = "AgentAttached";
			ColAgentStatus.HeaderText = string.Empty;
			ColAgentStatus.ImageLayout = DataGridViewImageCellLayout.Zoom;
			ColAgentStatus.Name = "colAgentAttached";
			ColAgentStatus.Width = 24;
			ColAgentStatus.Frozen = false;
			ColAgentStatus.SortMode = DataGridViewColumnSortMode.NotSortable;
			_colAppName = new DataGridViewTextBoxColumn();
			_colAppName.DataPropertyName = "ApplicationName";
			_colAppName.HeaderText = QuanoBexResources.AppGridView_AppHeader;
			_colAppName.Name = "colAppName";
			_colAppName.Width = 275;
			_colAppName.Frozen = false;
			_colAppName.SortMode = DataGridViewColumnSortMode.Automatic;
			ColUrlCount.HeaderText = QuanoBexResources.AppGridView_UrlHeader;
			ColUrlCount.DataPropertyName = "UrlsAnalyzed";
			ColUrlCount.Name = "colUrlCount";
			ColUrlCount.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			ColUrlCount.Width = 45;
			ColUrlCount.Frozen = false;
			ColUrlCount.SortMode = DataGridViewColumnSortMode.Automatic;
			ColLastActivity.HeaderText = QuanoBexResources.AppGridView_LastActivityHeader;
			ColLastActivity.DataPropertyName = "LastActivity";
			ColLastActivity.DefaultCellStyle.Format = "MM/dd/yyyy HH:mm:ss";
			ColLastActivity.Name = "colLastActivity";
			ColLastActivity.Width = 125;
			ColLastActivity.Frozen = false;
			ColLastActivity.SortMode = DataGridViewColumnSortMode.Automatic;
			// The order of this call makes the name column index 1, which MarkErroredApplications
			// relies on through Cells[1].
			dgvApplications.Columns.AddRange(ColAgentStatus, _colAppName, ColUrlCount, ColLastActivity);
			ColAgentStatus.DefaultCellStyle.Padding = new Padding(3);
		}

		private void MsgController_OnReceivedApplications(object sender, ApplicationsEventArgs e)
		{
			PopulateApplications(e.Applications);
		}

		private void PopulateApplications(List<TrayApplication> applications)
		{
			if (dgvApplications.InvokeRequired)
			{
				// Queues the same call on the UI thread and returns at once, so work arriving from
				// another thread never touches the grid directly.
				dgvApplications.BeginInvoke(new Action<List<TrayApplication>>(PopulateApplications), applications);
				return;
			}

			// A shown path missing from the update means an app was removed or replaced, so the
			// rows are rebuilt; otherwise shown rows are updated and new paths appended.
			var appRemoved = _appPaths.Exists(path => !applications.Exists(app => app.PhysicalPath == path));
			// With paths A and B shown, an update of A, B and C takes the first branch, updating A
			// and B and appending C. An update of A and C sets appRemoved because B is missing, so
			// the rows are rebuilt.
			if (applications.Count > _apps.Count && !appRemoved)
			{
				UpdateApps(applications);
				AddApp(applications);
			}
			else if (applications.Count < _apps.Count || appRemoved)
			{
				_apps.Clear();
				_appPaths.Clear();
				AddApp(applications);
			}
			else
			{
				// Reached when the counts match and no shown path is missing, so each row is
				// refreshed in place.
				UpdateApps(applications);
			}

			if (dgvApplications.Columns.Count > 0 && _colAppName != null)
			{
				dgvApplications.Sort(_colAppName, ListSortDirection.Ascending);
			}

			// Recomputed after every update from the merged list, not from the incoming message
			// alone.
			_controller.AgentState.IISFullAppsBeingAnalyzed = DoesAnyApplicationHaveAgentAttached();
		}

		private void UpdateApps(List<TrayApplication> applications)
		{
			foreach (var app in _apps)
			{
				// Matching is by physical path only, so a renamed application keeps its row and
				// takes the new name.
				var appUpdate = GetAppUpdate(app, applications);

				if (appUpdate == null)
				{
					continue;
				}

				// Each field is written only when its value differs from the one received.
				if (app.ApplicationName != appUpdate.ApplicationName)
				{
					app.ApplicationName = appUpdate.ApplicationName;
				}

				if (app.AgentAttached != appUpdate.AgentAttached)
				{
					app.AgentAttached = appUpdate.AgentAttached;
				}

				if (app.UrlsAnalyzed != appUpdate.UrlsAnalyzed)
				{
					app.UrlsAnalyzed = appUpdate.UrlsAnalyzed;
				}

				if (app.LastActivity != appUpdate.LastActivity)
				{
					app.LastActivity = appUpdate.LastActivity;
				}

				if (app.Status != appUpdate.Status)
				{
					app.Status = appUpdate.Status;
				}
			}
		}

		/// <summary>
		/// Scans the list and returns the first entry with the same path, or null when there is
		/// none.
		/// </summary>
		private static TrayApplication GetAppUpdate(TrayApplication app, List<TrayApplication> applications)
		{
			var i = 0;
			while (i < applications.Count)
			{
				TrayApplication a = applications[i];
				if (a.PhysicalPath == app.PhysicalPath)
				{
					return a;
				}

				i++;
			}

			return null;
		}

		private void AddApp(List<TrayApplication> applications)
		{
			foreach (var trayApplication in applications)
			{
				// Also skips a path repeated within one update, because the path is recorded as
				// soon as its first occurrence is added.
				if (_appPaths.Contains(trayApplication.PhysicalPath))
				{
					continue;
				}

				_apps.Add(trayApplication);
				_appPaths.Add(trayApplication.PhysicalPath);
			}
		}

		private bool DoesAnyApplicationHaveAgentAttached()
		{
			foreach (var app in _apps)
			{
				if (app.AgentAttached)
				{
					return true;
				}
			}

			return false;
		}

		private void dgvApplications_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			if (dgvApplications.Columns[e.ColumnIndex].Name == "colAgentAttached")
			{
				// A null value is left untouched, and any other value is cast to bool and replaced
				// by one of two images.
				if (e.Value != null)
				{
					var agentAttached = (bool)e.Value;
					if (agentAttached)
					{
						e.Value = QuanoBexResources.telrario_sensor_30;
					}
					else
					{
						e.Value = QuanoBexResources.telrario_sensor_invis_30;
					}
				}
			}

			if (dgvApplications.Columns[e.ColumnIndex].Name == "colLastActivity")
			{
				// DateTime.MinValue is shown as a blank cell instead of a formatted date.
				if (e.Value != null && (DateTime)e.Value == DateTime.MinValue)
				{
					e.Value = string.Empty;
				}
			}
		}

		private void dgvApplications_SelectionChanged(object sender, EventArgs e)
		{
			// Clears every selection at once, so no row stays highlighted.
			dgvApplications.ClearSelection();
		}

		private void MsgController_OnReceivedAppPools(object sender, AppPoolsEventArgs e)
		{
			MarkErroredApplications(e.AppPools);
		}

		/// <summary>
		/// Pool messages carry application names rather than paths, so matching here is by
		/// ApplicationName. An errored pool's apps turn dark red, whatever their own status.
		/// </summary>
		private void MarkErroredApplications(List<TrayAppPool> appPools)
		{
			if (dgvApplications.InvokeRequired)
			{
				dgvApplications.BeginInvoke(new Action<List<TrayAppPool>>(MarkErroredApplications), appPools);
				return;
			}

			var appsInAppPools = new List<string>();
			foreach (var appPool in appPools)
			{
				// Only pools in the Error state contribute names, and the rest are ignored.
				if (appPool.PoolStatus != AppPoolStatus.Error)
				{
					continue;
				}

				appsInAppPools.AddRange(appPool.Applications);
			}

			// Row i is paired with _apps[i], which assumes the grid rows and the bound list are in
			// the same order after sorting.
			for (var i = 0; i < dgvApplications.Rows.Count; i++)
			{
				var app = _apps[i];
				var row = dgvApplications.Rows[i];
				if (appsInAppPools.Contains(app.ApplicationName))
				{
					row.Cells[1].ToolTipText = @"Analysis stopped by error in profiler. Try restarting application pool or IIS.";
					row.Cells[1].Style.ForeColor = Color.DarkRed;
				}
				else
				{
					// Apps outside errored pools are coloured by status: Archived is dark gray,
					// ShouldBeAnalyzed and Trial use the default colour, and any other status is
					// dark red.
					if (app.Status == ApplicationStatus.Archived)
					{
						row.Cells[1].Style.ForeColor = Color.DarkGray;
					}
					else if (app.Status == ApplicationStatus.ShouldBeAnalyzed || app.Status == ApplicationStatus.Trial)
					{
						row.Cells[1].Style.ForeColor = _defaultColor;
					}
					else
					{
						row.Cells[1].Style.ForeColor = Color.DarkRed;
					}

					// The tooltip is rebuilt from the status each time, replacing any earlier
					// error tooltip on the cell.
					row.Cells[1].ToolTipText = TrayApplication.GetApplicationMessageForStatus(app.Status);
				}
			}
		}
	}
}
