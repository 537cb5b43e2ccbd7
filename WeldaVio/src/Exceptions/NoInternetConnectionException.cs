/*
 * A plain exception type that adds nothing to Exception; the constructors only forward the
 * optional message and inner exception.
 */
using System;

namespace WeldaVio.Exceptions
{
    public class NoInternetConnectionException : Exception
    {
        public NoInternetConnectionException() { }
        public NoInternetConnectionException(string message) : base(message) { }
        public NoInternetConnectionException(string message, Exception inner) : base(message, inner) { }
    }
}
