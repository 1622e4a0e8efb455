using System;
using System.Runtime.Serialization;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// A package could not be converted from or to its XML Descriptor.
	/// </summary>
	[Serializable]
	public class PackageConversionException : Exception
	{
		public PackageConversionException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Serialization constructor, which lets a [Serializable] exception be rebuilt from its
		/// stored data.
		/// </summary>
		protected PackageConversionException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
