/*
 * Exception type with no members of its own; its three constructors pass nothing, a message, or a
 * message plus inner exception to Exception.
 */
using System;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Description of PackageContentServerProtocolException.
	/// </summary>
	public class PackageContentServerProtocolException : Exception
	{
		public PackageContentServerProtocolException():base()
		{			
		}
		
		public PackageContentServerProtocolException(String msg):base(msg)
		{			
		}
		
		public PackageContentServerProtocolException(String msg, Exception inner):base(msg, inner)
		{			
		}
		
	}
}
