/*
 * A plain exception type with no members of its own; each constructor passes its message and inner
 * exception to Exception.
 */
using System;

namespace WeldaVio.Exceptions
{
    public class InvalidSessionIdException : Exception
    {
        public InvalidSessionIdException() { }
        public InvalidSessionIdException(string message) : base(message) { }
        public InvalidSessionIdException(string message, Exception inner) : base(message, inner) { }
    }
}
