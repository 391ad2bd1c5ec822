using System.ComponentModel;
using System.Windows.Forms;

namespace QuanoBex.FormControls
{
	partial class ApplicationGrid
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				if (_controller != null)
				{
					_controller.MsgController.OnReceivedApplications -= MsgController_OnReceivedApplications;
					_controller.MsgController.OnReceivedAppPools -= MsgController_OnReceivedAppPools;
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.dgvApplications = new DataGridView();
			((System.ComponentModel.ISupportInitialize)(this.dgvApplications)).BeginInit();
			this.SuspendLayout();
			// 
			// dgvApplications
			// 
			this.dgvApplications.AllowUserToAddRows = false;
			this.dgvApplications.AllowUserToDeleteRows = false;
			this.dgvApplications.AllowUserToResizeRows = false;
			this.dgvApplications.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgvApplications.Dock = DockStyle.Fill;
			this.dgvApplications.EditMode = DataGridViewEditMode.EditProgrammatically;
			this.dgvApplications.Location = new System.Drawing.Point(0, 0);
			this.dgvApplications.MultiSelect = false;
			this.dgvApplications.Name = "dgvApplications";
			this.dgvApplications.ReadOnly = true;
			this.dgvApplications.RowHeadersVisible = false;
			this.dgvApplications.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.dgvApplications.RowTemplate.ReadOnly = true;
			this.dgvApplications.ScrollBars = ScrollBars.Vertical;
			this.dgvApplications.Size = new System.Drawing.Size(308, 150);
			this.dgvApplications.TabIndex = 0;
			this.dgvApplications.CellFormatting += new DataGridViewCellFormattingEventHandler(this.dgvApplications_CellFormatting);
			this.dgvApplications.SelectionChanged += new System.EventHandler(this.dgvApplications_SelectionChanged);
			// 
			// ApplicationGrid
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.dgvApplications);
			this.Name = "ApplicationGrid";
			this.Size = new System.Drawing.Size(308, 150);
			((System.ComponentModel.ISupportInitialize)(this.dgvApplications)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
