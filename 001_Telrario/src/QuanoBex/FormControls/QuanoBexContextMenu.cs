/*
 * Builds a tray context menu with a bold status entry, a separator entry and an exit entry, and
 * raises OnShowStatusClicked or OnExitClicked when those entries are clicked.
 */
using System;
using System.Windows.Forms;

namespace QuanoBex.FormControls
{
	class QuanoBexContextMenu : System.Windows.Forms.ContextMenuStrip
	{
		public event System.EventHandler OnShowStatusClicked;
		public event System.EventHandler OnExitClicked;

		bool _disposed;

		public QuanoBexContextMenu() {
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();

			string statusText = QuanoBexResources.ContextMenu_ShowStatus;

			ToolStripItem statusItem = this.Items.Add(statusText, null, new System.EventHandler(this.ShowStatusClickedHandler));
			statusItem.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
			this.Items.Add(QuanoBexResources.ContextMenu_Separator);
			string exitText = QuanoBexResources.ContextMenu_Exit;
			this.Items.Add(exitText, null, new System.EventHandler(this.ExitClickedHandler));

			this.ResumeLayout(false);
		}

		void ShowStatusClickedHandler(object sender, EventArgs e)
		{
			// The event is raised only when a handler is attached, and the clicked menu item is
			// passed as sender.
			if (OnShowStatusClicked != null)
			{
				this.OnShowStatusClicked(sender, e);
			}
		}

		void ExitClickedHandler(object sender, EventArgs e)
		{
			if (OnExitClicked != null)
			{
				this.OnExitClicked(sender, e);
			}
		}

		public new void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (_disposed) return;
			base.Dispose(disposing);
		}
	}
}
