/*
 * ComboBox in the menu font and text color whose DropDownList style lets the user only pick listed
 * items, not type text.
 */
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents {

	////////////////////////////////////////////////////////////
	//
	// SUComboBox
	//
	////////////////////////////////////////////////////////////
	public class SUComboBox : ComboBox {
		public SUComboBox() {
			Font = SystemInformation.MenuFont;
			ForeColor = System.Drawing.SystemColors.MenuText;
			DropDownStyle = ComboBoxStyle.DropDownList;
		}
	}
}
