/*
 * Declares the downloader's exception types, a factory that chooses an IFileDownloader by
 * connection type, and a base class that forwards downloaded sizes to an optional delegate.
 */
using System;

using Telrevex.ConnectionSettings;
using Telrevex.Util;

namespace Telrevex.FileDownloader
{
	public class NotEnoughDiskSpace : Exception
	{
		public NotEnoughDiskSpace():base()
		{}
		public NotEnoughDiskSpace(string msg):base(msg)
		{}
		public NotEnoughDiskSpace(string msg, Exception inner):base(msg,inner)
		{}
	}

	public class FactoryFileDownloader
	{
		/// <summary>
		/// DIRECT and PROXY both yield a DirectFileDownloader and SOCK yields a
		/// SocksFileDownloader. Any other type, or an exception such as one from a null bean, is
		/// written to the console and returns null, so callers must check the result.
		/// </summary>
		public static IFileDownloader GetInstance(ConnectionSettingsBean bean)
		{
			try
			{
				switch(bean.ConnectionType)
				{
					case CONNECTION_TYPE.DIRECT:
						return new DirectFileDownloader();
					case CONNECTION_TYPE.PROXY:
						return new DirectFileDownloader();
					case CONNECTION_TYPE.SOCK:
						return new SocksFileDownloader();
				}
			}
			catch(Exception e)
			{
				Console.WriteLine("An error ocurred while getting a IFileDownloader implementation: " + e.StackTrace + ", " + e.Message);
			}

			return null;
		}
	}

	public class CertificateValidationException : Exception
	{
		public CertificateValidationException():base()
		{}
		public CertificateValidationException(string msg):base(msg)
		{}
		public CertificateValidationException(string msg, Exception inner):base(msg,inner)
		{}
	}

	public class ConnectException : Exception
	{
		public ConnectException():base()
		{}
		public ConnectException(string msg):base(msg)
		{}
		public ConnectException(string msg, Exception inner):base(msg,inner)
		{}
	}

	
	public class DownloadReporter
	{
		protected downloadingDelegate downDelegate = null;
		
		/// <summary>
		/// Subclasses report sizes here; when no delegate is set, the value is dropped.
		/// </summary>
		protected void ReturnDownloadedSize(long size)
		{
			if(downDelegate!=null)
				downDelegate(size);
		}
	}
}
