/*
 * RadioButton given the system menu font, the menu text color and the system-drawn flat style in
 * its constructor.
 */
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents {
	////////////////////////////////////////////////////////////
	//
	// SURadioButton
	//
	////////////////////////////////////////////////////////////
	public class SURadioButton : RadioButton {
		public SURadioButton() {
			Font = SystemInformation.MenuFont;
			FlatStyle = FlatStyle.System;
			ForeColor = System.Drawing.SystemColors.MenuText;
		}
	}
}
