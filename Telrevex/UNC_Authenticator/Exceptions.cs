/*
 * Defines four exception types for the UNC authenticator. Each offers the usual three
 * constructors: none, a message, and a message with an inner exception.
 */
using System;

namespace Telrevex.UNC_Authenticator
{
	public class ConnectionFailureException 
		: Exception
	{
		public ConnectionFailureException() {}
		public ConnectionFailureException(string str) : base(str){}
		public ConnectionFailureException(string str, Exception exc) : base(str, exc){}
	}

	public class MaxAttemptException
		: Exception
	{
		public MaxAttemptException() {}
		public MaxAttemptException(string str) : base(str){}
		public MaxAttemptException(string str, Exception exc) : base(str, exc){}
	}

	/// <summary>
	/// Unlike the other three, this one derives from ApplicationException. A handler for
	/// ApplicationException catches it, while the other three pass through.
	/// </summary>
	public class NullReferenceShareNameException
		: System.ApplicationException
	{
		public NullReferenceShareNameException(){}
		public NullReferenceShareNameException(string str) : base(str){}
		public NullReferenceShareNameException(string str, Exception exc) : base(str, exc){}
	}

	public class NullReferenceApplicationIDException
		: Exception
	{
		public NullReferenceApplicationIDException() {}
		public NullReferenceApplicationIDException(string str) : base(str){}
		public NullReferenceApplicationIDException(string str, Exception exc) : base(str, exc){}
	}
}
