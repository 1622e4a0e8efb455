/*
 * RichTextBox base for SUReadOnlyRichTextBox, set up with the shared plain font from Tools and
 * menu text on window background colors.
 */
using System.Windows.Forms;

using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents {

	////////////////////////////////////////////////////////////
	//
	// SURichTextBox
	//
	////////////////////////////////////////////////////////////
	public class SURichTextBox : RichTextBox {
		public SURichTextBox() {
			Font = Tools.PlainFont;
			ForeColor = System.Drawing.SystemColors.MenuText;
			BackColor = System.Drawing.SystemColors.Window;
		}
	}
}
