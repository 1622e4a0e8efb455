using System;

namespace Rendavan.Engine.DataBaseExceptions
{
	/// <summary>
	/// An excpetion that is throw when the update is not found in the system.
	/// </summary>
	public class UpdateNotFoundException: System.Exception
	{
		public UpdateNotFoundException():base()
		{}
		public UpdateNotFoundException(string msg):base(msg)
		{}
		/// <summary>
		/// Keeps the original failure as the inner exception for callers to inspect.
		/// </summary>
		public UpdateNotFoundException(string msg, Exception inner):base(msg, inner)
		{}
	
	}
}
