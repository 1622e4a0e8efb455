/*
 * Declares an ApplicationException subclass with no members of its own; its three constructors
 * pass nothing, a message, or a message and cause to the base class.
 */
using System;

namespace Telrevex.Helpcenter.LocalRepositoryIndexProcessor
{
	/// <summary>
	/// Summary description for LocalRepositoryDatabaseException.
	/// </summary>
	public class LocalRepositoryDatabaseException : ApplicationException
	{
		public LocalRepositoryDatabaseException():base()
		{
		}
        
		public LocalRepositoryDatabaseException(string message):base(message)
		{
		}

		public LocalRepositoryDatabaseException(string message, Exception cause):base(message, cause)
		{
		}
	}
}
