using System;

namespace Rendavan.Engine.Process
{
    /// <summary>
    /// Exception thrown when a error event is entered into the EgatherManager.
    /// </summary>
    /// <version>1.0</version>
    public class EgatherException : Exception
    {
        /// <summary>
        /// Wraps a lower-level failure; the cause stays reachable through InnerException along with
        /// its own stack trace.
        /// </summary>
        public EgatherException()
        {
        }

        public EgatherException(String msg)
            : base(msg)
        {
        }

        public EgatherException(String msg, Exception inner)
            : base(msg, inner)
        {
        }
    }
}
