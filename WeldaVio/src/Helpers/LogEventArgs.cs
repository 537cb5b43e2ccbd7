/*
 * Event arguments that carry one log message, set in the constructor and exposed read-only.
 */
using System;

namespace WeldaVio.Helpers
{
    public class LogEventArgs : EventArgs
    {
        private string _message;

        public string Message
        {
            get { return _message; }
        }

        public LogEventArgs(string message)
        {
            _message = message;
        }
    }
}
