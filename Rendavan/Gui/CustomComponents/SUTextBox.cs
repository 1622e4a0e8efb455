/*
 * TextBox that starts with the system menu font and the menu text color and otherwise keeps
 * TextBox defaults.
 */
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents {
	
	////////////////////////////////////////////////////////////
	//
	// SUTextBox
	//
	////////////////////////////////////////////////////////////
	public class SUTextBox : TextBox {
		public SUTextBox() {
			Font = SystemInformation.MenuFont;
			ForeColor = System.Drawing.SystemColors.MenuText;
		}
	}
}
