/*
 * Declares an Exception subclass that adds no state or behavior, passing any message and inner
 * exception straight to the base constructors.
 */
using System;

namespace Rendavan.Sdk.Exceptions
{
    public class AnotherInstanceRunningException : Exception
    {
        public AnotherInstanceRunningException() : base() { }
        public AnotherInstanceRunningException(String msg) : base(msg) { }
        public AnotherInstanceRunningException(String msg, Exception inner) : base(msg, inner) { }
    }
}
