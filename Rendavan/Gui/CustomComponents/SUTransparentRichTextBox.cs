/*
 * RichTextBox that allows transparent back colors, adds bit 32 to its extended window style, and
 * paints no background of its own.
 */
using System.Windows.Forms;

using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents {
	
	////////////////////////////////////////////////////////////
	//
	// SUTransparentRichTextBox
	//
	////////////////////////////////////////////////////////////
	public class SUTransparentRichTextBox : RichTextBox {
		public SUTransparentRichTextBox() {
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		
			Font = Tools.PlainFont;
			ForeColor = System.Drawing.SystemColors.MenuText;
		}
		
		protected override CreateParams CreateParams {
			get {
				CreateParams cp = base.CreateParams;
				cp.ExStyle |= 32;
				return cp;
			}
		}

		/// <summary>
		/// With no body, no background fill is drawn, so whatever lies beneath stays visible.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent) {
		}
	}
}
