/*
 * Wraps a visible tray NotifyIcon that starts with a default image and tooltip. UpdateIcon swaps
 * the image to match a health state, and ShowNotification shows a balloon titled with the product
 * name. Mouse clicks on the icon are passed on through the MouseClick delegate field when one is
 * set. Disposing releases the NotifyIcon. A status-strip label subclass shows its tooltip text
 * near the cursor, in its own ToolTip, on hover.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QuanoBex.Util;
using QuanoBex.Model;

namespace QuanoBex.FormControls
{
	public class TelrarioSystemIcon : IDisposable
	{
		private NotifyIcon _notifyIcon;
		private bool _disposed = false;

		public ContextMenuStrip ContextMenuStrip
		{
			get { return _notifyIcon.ContextMenuStrip; }
			set { _notifyIcon.ContextMenuStrip = value; }
		}

		public MouseEventHandler MouseClick;

		public TelrarioSystemIcon()
		{
			_notifyIcon = new NotifyIcon();
			_notifyIcon.Visible = true;
			_notifyIcon.MouseClick += _notifyIcon_MouseClick;
			_notifyIcon.Text = BrandingHelper.Format(QuanoBexResources.ProductName) + " " + QuanoBexResources.TrayIconText;
			_notifyIcon.Icon = QuanoBexResources.telrario_sensor;
		}

		public void UpdateIcon(TelrarioHealth health)
		{
			// A health value with no case below leaves the current icon as it is.
			switch (health)
			{
				case TelrarioHealth.Healthy:
					_notifyIcon.Icon = QuanoBexResources.telrario_sensor_healthy;
					break;
				case TelrarioHealth.NoApplicationsAnalyzed:
					_notifyIcon.Icon = QuanoBexResources.telrario_sensor_no_apps;
					break;
				case TelrarioHealth.NotRunning:
					_notifyIcon.Icon = QuanoBexResources.telrario_sensor_no_service_gray;
					break;
				case TelrarioHealth.Error:
					_notifyIcon.Icon = QuanoBexResources.telrario_sensor_error;
					break;
			}
		}

		/// <summary>
		/// The timeout is in milliseconds, and unlike the tooltip text, the title is not passed
		/// through BrandingHelper.
		/// </summary>
		public void ShowNotification(string notificationMessage, int timeout, ToolTipIcon icon) {
			_notifyIcon.ShowBalloonTip(timeout, QuanoBexResources.ProductName, notificationMessage, icon);
		}

		private void _notifyIcon_MouseClick(object sender, MouseEventArgs e) {
			if (MouseClick != null) {
				this.MouseClick(sender, e);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// A repeat call returns at once, so the NotifyIcon is disposed at most once.
			if (_disposed) return;

			if (disposing)
			{
				if (_notifyIcon != null)
				{
					_notifyIcon.Dispose();
				}
				_notifyIcon = null;
			}
			_disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

	}

	class TelrarioToolStripStatusLabel : ToolStripStatusLabel
	{
		ToolTip _toolTip = new ToolTip();

		protected override void OnMouseHover(EventArgs e)
		{
			// Lifts the tip 20 pixels above the cursor before converting to Parent's client
			// coordinates, so screen point (500, 300) becomes (500, 280).
			var point = new System.Drawing.Point()
			{
				X = Control.MousePosition.X,
				Y = Control.MousePosition.Y - 20
			};
			point = Parent.PointToClient(point);
			_toolTip.Show(ToolTipText, Parent, point, 2000);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_toolTip.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
