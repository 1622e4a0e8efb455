/*
 * Button subclass whose constructor applies the system menu font, the system-drawn flat style and
 * the menu text color.
 */
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents {
	
	////////////////////////////////////////////////////////////
	//
	// SUButton
	//
	////////////////////////////////////////////////////////////
	public class SUButton : Button {
		public SUButton() {
			Font = SystemInformation.MenuFont;
			FlatStyle = FlatStyle.System;
			ForeColor = System.Drawing.SystemColors.MenuText;
		}
	}
}
