/*
 * Stops a thread by shutting down its WPF dispatcher, if one exists, then waiting for the thread
 * to end.
 */
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace System.Threading
{
    public static class ThreadExtensions
    {
        /// <summary>
        /// Shutdown the thread
        /// </summary>
        public static void Shutdown(this Thread thread)
        {
            if (!thread.IsAlive)
            {
                return;
            }
            Dispatcher dispatcher = System.Windows.Threading.Dispatcher.FromThread(thread);
            if (dispatcher != null)
            {
                // Ending the dispatcher's message loop lets a thread blocked in it return, so the
                // Join below can finish.
                dispatcher.InvokeShutdown();
            }
            thread.Join();
        }
    }
}
