using System;

namespace Rendavan.Engine.Process
{
    /// <summary>
    /// Exception thrown when a HelloSuccessful event is entered into the HelloProcessManager
    /// </summary>
    /// <version>1.0</version>
    public class HelloProcessException : Exception
    {
            
        public HelloProcessException()
        {
        }

        public HelloProcessException(String msg)
            : base(msg)
        {
        }

        /// <summary>
        /// Keeps the triggering exception as InnerException, so a handler still sees the original
        /// error and its stack trace.
        /// </summary>
        public HelloProcessException(String msg, Exception inner)
            : base(msg, inner)
        {
        }
    }
}
