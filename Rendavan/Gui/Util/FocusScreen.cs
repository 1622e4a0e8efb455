/*
 * Screen contract for taking focus and receiving an array of event handlers.
 */
using System;

namespace Rendavan.Gui.Util
{
	public interface FocusScreen
	{
		void SetFocusScreen();
		void SetActions(EventHandler[] eh);
	}
}
