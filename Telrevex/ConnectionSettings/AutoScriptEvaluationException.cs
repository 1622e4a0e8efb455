namespace Telrevex.ConnectionSettings
{
	using System;
	
	/// <summary>
	/// Exception thrown when an error occurs while evaluating the autoconfiguration
	/// script
	/// </summary>
	public class AutoScriptEvaluationException : ApplicationException
	{
		public AutoScriptEvaluationException()
		{
		}


		/// <summary>
		/// The form RunAutoScript uses when the script returns a known error string.
		/// </summary>
		public AutoScriptEvaluationException(String str): base(str)
		{
		}


		/// <summary>
		/// Keeps the underlying failure as InnerException.
		/// </summary>
		public AutoScriptEvaluationException(String str, Exception exc): base(str, exc)
		{
		}
	}
}
