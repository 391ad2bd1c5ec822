/*
 * Shows a read-only grid of application pool records that a message controller pushes in, and
 * keeps the grid in step with each new list. Initialize subscribes to the controller's event, and
 * each event runs PopulateAppPools. That method moves onto the grid's UI thread, then either fills
 * and sorts the bound list on the first load or merges the new list into it by name.
 * CellFormatting adds per-column tooltips and a status colour, and Dispose detaches the event
 * handler.
 */
namespace QuanoBex.FormControls
{
    using Telrario.RemoteServices.DataContracts;
    using QuanoBex.Model;
    using QuanoBex.Model.ServiceCommClient.RemoteEventArgs;
    using QuanoBex.Util;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class AppPoolPanel : UserControl
    {
        /// <summary>
        /// The grid's data source. Rows are updated, removed and added on this list in place, so
        /// DataSource is set only once.
        /// </summary>
        private readonly SortableBindingList<TrayAppPool> _appPools = new SortableBindingList<TrayAppPool>();

        private TrayController _controller;

        /// <summary>
        /// Read after the constructor binds the grid. Statuses with no explicit mapping fall back
        /// to this colour.
        /// </summary>
        private readonly Color _defaultColor;

        /// <summary>
        /// Kept as a field so the first load can sort by it.
        /// </summary>
        private DataGridViewColumn _appCountColumn;

        private IContainer components;

        private DataGridView dataGridAppPools;

        public AppPoolPanel()
        {
            this.InitializeComponent();
            this.InitializeAppPoolDataGridView();
            this.dataGridAppPools.ClearSelection();
            this.dataGridAppPools.DataSource = this._appPools;
            this._defaultColor = this.dataGridAppPools.DefaultCellStyle.ForeColor;
            // Clearing on every selection change means rows never stay highlighted in this
            // display-only grid.
            this.dataGridAppPools.SelectionChanged += this.DataGridAppPools_SelectionChanged;
            this.dataGridAppPools.CellFormatting += this.DataGridAppPools_CellFormatting;
        }

        private void DataGridAppPools_SelectionChanged(object sender, EventArgs e)
        {
            this.dataGridAppPools.ClearSelection();
        }

        private void InitializeAppPoolDataGridView()
        {
            // With automatic columns off, only the six columns added below appear. Their order
            // gives the indexes Name 0, Mode 1, CLR 2, Apps 3, User 4, Status 5, which the
            // CellFormatting switch depends on, so reordering them breaks the tooltips and
            // colours.
            this.dataGridAppPools.AutoGenerateColumns = false;
            this.dataGridAppPools.BorderStyle = BorderStyle.None;
            this.dataGridAppPools.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridAppPools.Columns.Add(CreateDataGridViewTextColumn("Name", nameof(TrayAppPool.Name), 110, DataGridViewAutoSizeColumnMode.None, DataGridViewContentAlignment.MiddleLeft));
            this.dataGridAppPools.Columns.Add(CreateDataGridViewTextColumn("Mode", nameof(TrayAppPool.PipelineMode), 48, DataGridViewAutoSizeColumnMode.None, DataGridViewContentAlignment.MiddleCenter));
            this.dataGridAppPools.Columns.Add(CreateDataGridViewTextColumn("CLR", nameof(TrayAppPool.ClrVersion), 66, DataGridViewAutoSizeColumnMode.None, DataGridViewContentAlignment.MiddleCenter));
            this._appCountColumn = CreateDataGridViewTextColumn("Apps", nameof(TrayAppPool.AppCount), 40, DataGridViewAutoSizeColumnMode.None, DataGridViewContentAlignment.MiddleCenter);
            this.dataGridAppPools.Columns.Add(this._appCountColumn);
            this.dataGridAppPools.Columns.Add(CreateDataGridViewTextColumn("User", nameof(TrayAppPool.User), 110, DataGridViewAutoSizeColumnMode.None, DataGridViewContentAlignment.MiddleLeft));
            // Status is the only Fill column, so it takes whatever width the fixed columns leave.
            this.dataGridAppPools.Columns.Add(CreateDataGridViewTextColumn("Status", nameof(TrayAppPool.Status), 150, DataGridViewAutoSizeColumnMode.Fill, DataGridViewContentAlignment.MiddleLeft));
        }

        private static DataGridViewTextBoxColumn CreateDataGridViewTextColumn(
            string header,
            string propName,
            int width,
            DataGridViewAutoSizeColumnMode autoSizeMode = DataGridViewAutoSizeColumnMode.None,
            DataGridViewContentAlignment align = DataGridViewContentAlignment.MiddleCenter)
        {
            return new DataGridViewTextBoxColumn
            {
                HeaderText = header,
                DataPropertyName = propName,
                Width = width,
                AutoSizeMode = autoSizeMode,
                Frozen = false,
                SortMode = DataGridViewColumnSortMode.Automatic,
                DefaultCellStyle =
                {
                    Alignment = align
                }
            };
        }

        /// <summary>
        /// Until this runs the grid stays empty. Each call adds another subscription, so calling it
        /// twice makes each event populate the grid twice.
        /// </summary>
        internal void Initialize(TrayController controller)
        {
            this._controller = controller;
            this._controller.MsgController.OnReceivedAppPools += this.MsgController_OnReceivedAppPools;
        }

        private void MsgController_OnReceivedAppPools(object sender, AppPoolsEventArgs e)
        {
            this.PopulateAppPools(e.AppPools);
        }

        private void PopulateAppPools(List<TrayAppPool> appPools)
        {
            // The event can arrive on another thread. BeginInvoke queues the same call with the
            // same list on the UI thread and returns at once.
            if (this.dataGridAppPools.InvokeRequired)
            {
                this.dataGridAppPools.BeginInvoke(new Action<List<TrayAppPool>>(this.PopulateAppPools), appPools);
                return;
            }

            // This path runs on the first load, or whenever earlier removals left the list empty.
            // It adds every incoming pool and then sorts by app count, highest first. Later merges
            // append rows without sorting again.
            if (this._appPools.Count == 0)
            {
                foreach (var appPool in appPools)
                {
                    this._appPools.Add(appPool);
                }

                this.dataGridAppPools.Sort(this._appCountColumn, ListSortDirection.Descending);
                return;
            }

            // Indexes are collected in ascending order because the scan walks the list upward.
            var indexesToRemove = new List<int>();

            var updates = new List<Tuple<TrayAppPool, TrayAppPool>>();
            var index = 0;
            while (index < this._appPools.Count)
            {
                var localPool = this._appPools[index];
                var matched = false;

                foreach (var serverPool in appPools)
                {
                    // Pools are matched by Name. A server pool flagged Matched is skipped, so each
                    // server pool pairs with at most one local row. If two local rows share a name
                    // and the server sends that name once, the second local row is removed.
                    if (serverPool.Matched || serverPool.Name != localPool.Name) continue;
                    matched = true;

                    updates.Add(new Tuple<TrayAppPool, TrayAppPool>(localPool, serverPool));
                    serverPool.Matched = true;
                    break;
                }

                if (!matched)
                {
                    indexesToRemove.Add(index);
                }

                index++;
            }

            // Updates are applied after the scan, so the name lookups above always read the
            // unchanged local values.
            foreach (var p in updates)
            {
                p.Item1.Update(p.Item2);
            }

            var offset = 0;
            foreach (var i in indexesToRemove)
            {
                // Each removal shifts later rows down by one, so the count already removed is
                // subtracted. For example, removing indexes 1 and 3 from five rows removes 1, then
                // 3 - 1 = 2, which is the row that was at 3.
                this._appPools.RemoveAt(i - offset);
                offset++;
            }

            // Server pools still unflagged had no local row with the same name, so they are added
            // at the end.
            foreach (var appPool in appPools)
            {
                if (appPool.Matched) continue;
                this._appPools.Add(appPool);
            }
        }

        /// <summary>
        /// Dark green means the profiler is attached and dark red means an error. Dark gray covers
        /// pools that are not analysed, denied or blocked. Black marks pools that are attached but
        /// denied or blocked.
        /// </summary>
        private Color GetColorForAppPoolStatus(AppPoolStatus poolStatus)
        {
            switch (poolStatus)
            {
                case AppPoolStatus.ProfilerAttached:
                    return Color.DarkGreen;
                case AppPoolStatus.Error:
                    return Color.DarkRed;
                case AppPoolStatus.NotSupported:
                case AppPoolStatus.NotAnalyzedNoManaged:
                case AppPoolStatus.NotAnalyzedDueToClr2:
                case AppPoolStatus.NotAnalyzedOutOfSupport:
                case AppPoolStatus.Denylisted:
                case AppPoolStatus.BlockedByAllowlist:
                    return Color.DarkGray;
                case AppPoolStatus.AttachedAndDenylisted:
                case AppPoolStatus.AttachedAndBlockedByAllowlist:
                    return Color.Black;
                default:
                    return this._defaultColor;
            }
        }

        /// <summary>
        /// Runs for each cell as it is formatted. It finds the bound item by the cell's row index
        /// and sets the tooltip, or the colour, by column index.
        /// </summary>
        private void DataGridAppPools_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            TrayAppPool dataBoundInstance = this._appPools[e.RowIndex];
            DataGridViewRow row = this.dataGridAppPools.Rows[e.RowIndex];

            switch (e.ColumnIndex)
            {
                case 1:
                    // Any mode other than "IPM" is shown as Classic.
                    row.Cells[e.ColumnIndex].ToolTipText = dataBoundInstance.PipelineMode == "IPM" ? "Integrated" : "Classic";
                    break;
                case 2:
                    if (dataBoundInstance.ClrVersion.StartsWith("2.0"))
                    {
                        row.Cells[e.ColumnIndex].ToolTipText = "CLR2 is not supported.";
                    }
                    break;
                case 3:
                    // When a pool has no applications, the tooltip is left as it was.
                    if (dataBoundInstance.Applications.Length > 0)
                    {
                        row.Cells[e.ColumnIndex].ToolTipText = string.Join(Environment.NewLine, dataBoundInstance.Applications);
                    }
                    break;
                case 4:
                    row.Cells[e.ColumnIndex].ToolTipText = dataBoundInstance.User + Environment.NewLine + dataBoundInstance.Identity;
                    break;
                case 5:
                    // The colour is set on the single cell, so each row's status can show its own
                    // colour.
                    row.Cells[e.ColumnIndex].Style.ForeColor = this.GetColorForAppPoolStatus(dataBoundInstance.PoolStatus);
                    row.Cells[e.ColumnIndex].ToolTipText = (dataBoundInstance.PoolStatus == AppPoolStatus.Error) ?
                        "Analysis stopped by error in profiler. Try restarting application pool or IIS." : string.Empty;
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            // This check is true only if Initialize ran. Removing the handler stops the
            // controller's event from holding a reference to this panel and calling into it after
            // disposal.
            if (disposing && (this._controller != null))
            {
                this._controller.MsgController.OnReceivedAppPools -= this.MsgController_OnReceivedAppPools;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.dataGridAppPools = new DataGridView();
            ((ISupportInitialize)(this.dataGridAppPools)).BeginInit();
            this.SuspendLayout();
            // 
            // data grid
            // 
            this.dataGridAppPools.AllowUserToAddRows = false;
            this.dataGridAppPools.AllowUserToDeleteRows = false;
            this.dataGridAppPools.AllowUserToResizeColumns = true;
            this.dataGridAppPools.AllowUserToResizeRows = false;
            this.dataGridAppPools.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridAppPools.Dock = DockStyle.Fill;
            this.dataGridAppPools.Location = new System.Drawing.Point(0, 0);
            this.dataGridAppPools.Margin = new System.Windows.Forms.Padding(0);
            this.dataGridAppPools.MultiSelect = false;
            this.dataGridAppPools.Name = "dataGridAppPools";
            this.dataGridAppPools.ReadOnly = true;
            this.dataGridAppPools.RowHeadersWidth = 4;
            this.dataGridAppPools.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataGridAppPools.RowTemplate.Height = 24;
            this.dataGridAppPools.RowTemplate.ReadOnly = true;
            this.dataGridAppPools.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dataGridAppPools.ShowCellErrors = false;
            this.dataGridAppPools.ShowEditingIcon = false;
            this.dataGridAppPools.ShowRowErrors = false;
            this.dataGridAppPools.Size = new System.Drawing.Size(494, 297);
            this.dataGridAppPools.TabIndex = 0;
            // 
            // AppPoolPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridAppPools);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "AppPoolPanel";
            this.Size = new System.Drawing.Size(494, 297);
            ((ISupportInitialize)(this.dataGridAppPools)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
