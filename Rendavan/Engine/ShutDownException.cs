/*
 * Exception type with the three usual constructors, each passing its arguments to
 * System.Exception.
 */
using System;

namespace Rendavan.Engine
{
	public class ShutDownException: System.Exception
	{
		public ShutDownException()
			:base()
		{}
	
		public ShutDownException(string msg)
			:base(msg)
		{}
	
		public ShutDownException(string msg, Exception inner)
			: base(msg, inner)
		{}

	}
}
