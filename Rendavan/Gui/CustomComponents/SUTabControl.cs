/*
 * TabControl in the menu font that keeps normal drawing when the OS major version is 5 or 6, and
 * otherwise switches to owner drawing so OnDrawItem paints each tab on the window color.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents {
	public class SUTabControl : TabControl {
		private Color tabColor = System.Drawing.SystemColors.Window;
		
		public SUTabControl() {
			Font = SystemInformation.MenuFont;
			ForeColor = System.Drawing.SystemColors.MenuText;
			
			SetStyle(ControlStyles.DoubleBuffer, true);
			Version version = System.Environment.OSVersion.Version;
			if (version.Major == 5 && version.Minor >= 0) 
				this.DrawMode = TabDrawMode.Normal;
			else if (version.Major == 6) 
				this.DrawMode = TabDrawMode.Normal;
			else 
				this.DrawMode = TabDrawMode.OwnerDrawFixed;

		}

		/// <summary>
		/// The color is only stored in a private field and never reaches the base control;
		/// OnDrawItem paints with SystemColors.Window whatever this holds.
		/// </summary>
		public override Color BackColor {
			get { return tabColor; }
			set { tabColor = value; }
		}

		protected override void OnDrawItem(DrawItemEventArgs args) {
			base.OnDrawItem(args);
			string	name = this.TabPages[args.Index].Text;
			Rectangle rec = this.GetTabRect(args.Index);
			
			SolidBrush sb = new SolidBrush(SystemColors.Window);
			// The selected tab's rectangle is made 2 pixels taller and its text drawn 1 pixel
			// below the top, against 4 pixels for the other tabs.
			if (args.Index == this.SelectedIndex) {
				rec.Height = rec.Height + 2;
				args.Graphics.FillRectangle(sb, rec);
				args.Graphics.DrawString(name, this.Font, 
					new SolidBrush(SystemColors.MenuText), 
					rec.Left + 4, rec.Top + 1);
			}
			else {
				args.Graphics.FillRectangle(sb, rec);
				args.Graphics.DrawString(this.TabPages[args.Index].Text, this.Font, 
					new SolidBrush(SystemColors.MenuText), 
					rec.Left + 4, rec.Top + 4);
			}

			// Only the first tab gets a short diagonal line in the control color at its
			// bottom-left corner.
			if (args.Index == 0)
				args.Graphics.DrawLine(new Pen(SystemColors.Control), 
					rec.Left, rec.Bottom - 2, rec.Left + 1, rec.Bottom);
		}
	}
}
