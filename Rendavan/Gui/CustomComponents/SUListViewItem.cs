/*
 * List item built from its sub-item texts, drawn in the menu text color and font on the window
 * background color.
 */
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents {
	////////////////////////////////////////////////////////////
	//
	// SUListViewItem
	//
	////////////////////////////////////////////////////////////
	public class SUListViewItem : ListViewItem {
		public SUListViewItem(string[] items) : base(items){
			base.ForeColor = System.Drawing.SystemColors.MenuText;
			base.BackColor = System.Drawing.SystemColors.Window;
			base.Font = SystemInformation.MenuFont;
		}

	}
}
