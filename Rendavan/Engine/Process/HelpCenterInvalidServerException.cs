/*
 * Exception for an invalid HelpCenter server, exposing the standard message and inner-exception
 * constructors.
 */
using System;

namespace Rendavan.Engine.Process
{
	public class HelpCenterInvalidServerException : Exception
	{
		public HelpCenterInvalidServerException()
			: base()
		{
		}

		public HelpCenterInvalidServerException(string msg)
			: base(msg)
		{
		}

		public HelpCenterInvalidServerException(string msg, Exception inner)
			: base(msg,inner)
		{
		}
	}
}
