/*
 * Label in the menu font and text color with a transparent background, so the parent's background
 * shows behind the text.
 */
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents {
	
	////////////////////////////////////////////////////////////
	//
	// SULabel
	//
	////////////////////////////////////////////////////////////
	public class SULabel : Label {
		public SULabel() {
			Font = SystemInformation.MenuFont;
			BackColor = System.Drawing.Color.Transparent;
			ForeColor = System.Drawing.SystemColors.MenuText;
		}
	}
}
