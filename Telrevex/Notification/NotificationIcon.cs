using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telrevex.Notification
{
	/// <summary>
	/// Icon in the notification area (system tray) able to show balloon notices.
	/// </summary>
	public class NotificationIcon : IDisposable
	{
		/// <summary>
		/// Icon shown in the balloon
		/// </summary>
		public enum NotifyInfoFlags
		{
			None,
			Info,
			Warning,
			Error
		}

		/// <summary>
		/// Set to null by Dispose, so a second Dispose does nothing.
		/// </summary>
		private NotifyIcon notifyIcon = null;

		/// <summary>
		/// Occurs when the icon is clicked
		/// </summary>
		public event EventHandler Click;
		/// <summary>
		/// Occurs when the icon is double clicked
		/// </summary>
		public event EventHandler DoubleClick;
		/// <summary>
		/// Occurs when the balloon is clicked
		/// </summary>
		public event EventHandler BalloonClick;

		/// <summary>
		/// Forwards the events of the inner icon so that handlers get this object as sender.
		/// </summary>
		public NotificationIcon()
		{
			notifyIcon = new NotifyIcon();
			notifyIcon.Click += new EventHandler(notifyIcon_Click);
			notifyIcon.DoubleClick += new EventHandler(notifyIcon_DoubleClick);
			notifyIcon.BalloonTipClicked += new EventHandler(notifyIcon_BalloonTipClicked);
		}

		/// <summary>
		/// Tooltip text of the icon
		/// </summary>
		public string Text
		{
			get { return notifyIcon.Text; }
			set
			{
				// the notification area accepts up to 63 characters
				if (value != null && value.Length > 63)
					value = value.Substring(0, 63);
				notifyIcon.Text = value;
			}
		}

		/// <summary>
		/// Icon shown in the notification area
		/// </summary>
		public Icon Icon
		{
			get { return notifyIcon.Icon; }
			set { notifyIcon.Icon = value; }
		}

		/// <summary>
		/// True when the icon is shown in the notification area
		/// </summary>
		public bool Visible
		{
			get { return notifyIcon.Visible; }
			set { notifyIcon.Visible = value; }
		}

		/// <summary>
		/// Menu shown on a right click over the icon
		/// </summary>
		public ContextMenu ContextMenu
		{
			get { return notifyIcon.ContextMenu; }
			set { notifyIcon.ContextMenu = value; }
		}

		/// <summary>
		/// Shows a balloon over the icon
		/// </summary>
		/// <param name="title">Title of the balloon</param>
		/// <param name="text">Text of the balloon</param>
		/// <param name="type">Icon of the balloon</param>
		/// <param name="timeout">Time in milliseconds the balloon stays</param>
		public void ShowBalloon(string title, string text, NotifyInfoFlags type, int timeout)
		{
			// None, and any value outside the enum, shows the balloon without an icon.
			ToolTipIcon icon = ToolTipIcon.None;
			switch (type)
			{
				case NotifyInfoFlags.Info:
					icon = ToolTipIcon.Info;
					break;
				case NotifyInfoFlags.Warning:
					icon = ToolTipIcon.Warning;
					break;
				case NotifyInfoFlags.Error:
					icon = ToolTipIcon.Error;
					break;
			}
			// ShowBalloonTip rejects a null or empty text, so a single space is passed.
			if (text == null || text == "")
				text = " ";
			notifyIcon.ShowBalloonTip(timeout, title, text, icon);
		}

		/// <summary>
		/// Removes the icon from the notification area
		/// </summary>
		public void Dispose()
		{
			if (notifyIcon != null)
			{
				// Hidden before disposing so the icon leaves the notification area at once.
				notifyIcon.Visible = false;
				notifyIcon.Dispose();
				notifyIcon = null;
			}
		}

		private void notifyIcon_Click(object sender, EventArgs e)
		{
			if (Click != null)
				Click(this, e);
		}

		private void notifyIcon_DoubleClick(object sender, EventArgs e)
		{
			if (DoubleClick != null)
				DoubleClick(this, e);
		}

		private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
		{
			if (BalloonClick != null)
				BalloonClick(this, e);
		}
	}
}
