using System;

namespace Rendavan.Environment
{
	/// <summary>
	/// Raised when the session has to end with a restart of the machine.
	/// </summary>
	public class EnvManRebootException : Exception
	{
		public EnvManRebootException() : base()
		{
		}

		public EnvManRebootException(string message) : base(message)
		{
		}
	}
}
