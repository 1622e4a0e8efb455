using System;

namespace Rendavan.Environment
{
	/// <summary>
	/// Raised when the session has to end with a shut down of the application.
	/// </summary>
	public class EnvManShutDownException : Exception
	{
		public EnvManShutDownException() : base()
		{
		}

		public EnvManShutDownException(string message) : base(message)
		{
		}
	}
}
