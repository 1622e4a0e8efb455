/*
 * CheckBox subclass that takes the system menu font, the menu text color and the system-drawn flat
 * style when it is constructed.
 */
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents {
	////////////////////////////////////////////////////////////
	//
	// SUCheckBox
	//
	////////////////////////////////////////////////////////////
	public class SUCheckBox : CheckBox {
		public SUCheckBox() {
			Font = SystemInformation.MenuFont;
			FlatStyle = FlatStyle.System;
			ForeColor = System.Drawing.SystemColors.MenuText;
		}
	}
}
