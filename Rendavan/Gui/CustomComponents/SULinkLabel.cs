/*
 * LinkLabel in the menu font whose KeyDown handler raises Click when Space is pressed, so the link
 * works from the keyboard.
 */
using System;
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents {
	
	////////////////////////////////////////////////////////////
	//
	// SULinkLabel
	//
	////////////////////////////////////////////////////////////
	public class SULinkLabel : LinkLabel {
		public SULinkLabel() {
			Font = SystemInformation.MenuFont;
			FlatStyle = FlatStyle.System;
			KeyDown += new KeyEventHandler(KeyWasPressed);
		}
		
		private void KeyWasPressed(object sender, KeyEventArgs args) {
			// KeyData includes modifier keys, so Shift+Space or Ctrl+Space do not match here.
			if (args.KeyData.Equals(Keys.Space))
				InvokeOnClick(this, EventArgs.Empty);
		}
	}
}
