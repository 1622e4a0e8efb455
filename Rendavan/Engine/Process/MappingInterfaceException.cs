using System;

namespace Rendavan.Engine.Process
{
    /// <summary>
    /// Exception thrown when a MappingInterfaceSuccessfully event is entered
    /// into the MappingInterfaceManager.
    /// </summary>
    /// <version>1.0</version>
    public class MappingInterfaceException : Exception
    {

        public MappingInterfaceException()
        {
        }

        public MappingInterfaceException(String msg)
            : base(msg)
        {
        }

        /// <summary>
        /// Passing the underlying failure here keeps it as InnerException, so handlers can inspect
        /// the original cause and stack trace.
        /// </summary>
        public MappingInterfaceException(String msg, Exception inner)
            : base(msg, inner)
        {
        }
    }
}
