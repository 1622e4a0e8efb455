/*
 * Defines three exception types for eGather I/O, runtime and general failures. Each adds no state
 * of its own and only passes an optional message and inner exception to the matching base
 * Exception constructor.
 */
using System;

namespace Rendavan.Egather.Exceptions
{
	public class EgatherIOException : Exception
   	{
        /// <summary>
        /// The parameterless form leaves the message to the base Exception default.
        /// </summary>
        public EgatherIOException() {}
		public EgatherIOException(string msg) : base(msg) {}
		public EgatherIOException(string msg, Exception inner) : base(msg, inner) {}
	}
	public class EgatherRuntimeException : Exception
	{
		public EgatherRuntimeException() {}
		public EgatherRuntimeException(string msg) : base(msg) {}
		public EgatherRuntimeException(string msg, Exception inner) : base(msg, inner) {}
	}
	public class EgatherGeneralException : Exception
	{
		public EgatherGeneralException() {}
		public EgatherGeneralException(string msg) : base(msg) {}
		public EgatherGeneralException(string msg, Exception inner) : base(msg, inner) {}
	}
}
