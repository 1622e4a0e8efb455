using System;
using System.Windows.Forms;

namespace Rendavan.Gui.CustomComponents {
	////////////////////////////////////////////////////////////
	//
	// SUReadOnlyRichTextBox
	//
	////////////////////////////////////////////////////////////
	public class SUReadOnlyRichTextBox : SURichTextBox {
		public SUReadOnlyRichTextBox() {
			// With no tab stop and not selectable, keyboard focus moves past this box.
			ReadOnly = true;
			TabStop = false;
			SetStyle(ControlStyles.Selectable, false);
		}

		////////////////////////////////////////////////////////////
		// 
		// Need to set the focus to the parent when we recieve. 
		// This should successfully skip us to the next control.
		// 
		////////////////////////////////////////////////////////////
		protected override void OnGotFocus(EventArgs e) {
			// Parent must not be null here. Base OnGotFocus is not called, so GotFocus handlers
			// never run.
			base.Parent.Focus();
		}

		////////////////////////////////////////////////////////////
		//
		// In the event that we are receiving the focus because of a mouse
		// event, grab the next control manually.
		//
		////////////////////////////////////////////////////////////
		protected override void OnEnter(EventArgs e) {
			// FindForm must return a form. Base OnEnter is skipped, so Enter handlers never run.
			FindForm().SelectNextControl(this, true, true, true, false);
		}
	}
}
