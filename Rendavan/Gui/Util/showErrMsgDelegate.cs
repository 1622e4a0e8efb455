/*
 * Callback that receives an exception so it can be shown as an error message.
 */
using System;

namespace Rendavan.Gui.Util
{
	public delegate void showErrMsgDelegate(Exception e);
}
