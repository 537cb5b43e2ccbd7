using System;

namespace WeldaVio.Helpers
{
    /// <summary>
    /// The program's log: each entry goes to the console and to the subscribers of
    /// OnLogEntryAdded (the log window).
    /// </summary>
    public static class Logger
    {
        public static event EventHandler<LogEventArgs> OnLogEntryAdded;

        public static void Log(string message)
        {
            string entry = DateTime.Now.ToString("HH:mm:ss.fff") + " " + message;
            Console.WriteLine(entry);
            OnLogEntryAdded?.Invoke(null, new LogEventArgs(entry));
        }

        public static void LogUnexpected(string message)
        {
            Log("Unexpected: " + message);
        }

        public static void LogException(Exception exception, string message)
        {
            Log(message + Environment.NewLine + exception);
        }
    }
}
