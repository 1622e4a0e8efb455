using System;

namespace Rendavan.Engine.Process
{
    /// <summary>
    /// The exception thrown when a RestartMePrompt query hava been entered into RestartManager.
    /// This will indicate that the executing application needs to be restarted.
    /// </summary>
    /// <version>1.0</version>
    public class RestartNeededException : Exception
    {
            
        /// <summary>
        /// Carries no state of its own. The exception type is the restart signal, so callers tell
        /// it apart by type alone.
        /// </summary>
        public RestartNeededException()
        {
        }

        public RestartNeededException(String msg)
            : base(msg)
        {
        }

        public RestartNeededException(String msg, Exception inner)
            : base(msg, inner)
        {
        }

    }
}
