/*
 * DateTimePicker for entering a time: the "HH:mm" format shows 24-hour hours and minutes, and
 * ShowUpDown gives spin buttons instead of a calendar drop-down.
 */
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents {
	
	////////////////////////////////////////////////////////////
	//
	// SUTimePicker
	//
	////////////////////////////////////////////////////////////
	public class SUTimePicker : DateTimePicker {
		public SUTimePicker() {
			Font = SystemInformation.MenuFont;
			ForeColor = System.Drawing.SystemColors.MenuText;
			Format = DateTimePickerFormat.Custom;
			CustomFormat = "HH:mm";
			ShowUpDown = true;
		}
	}
}
