/*
 * Starts named background threads whose exceptions are logged through Logger instead of ending the
 * process, optionally in a given COM apartment. The dispatcher variant runs a start action,
 * releases the caller, then keeps a WPF dispatcher loop running on the thread.
 */
using WeldaVio.Helpers;
using System;
using System.Threading;

namespace WeldaVio.Helpers
{
    public class ThreadFactory
    {
        public static Thread StartNewBackground(string name, Action handler, ApartmentState apartmentState = ApartmentState.Unknown)
        {
            // The wrapper catches whatever handler throws, so the thread ends quietly after
            // logging.
            var thread = new Thread(() =>
            {
                try { handler(); }
                catch (Exception ex)
                {
                    Logger.LogUnexpected("Exception in thread '" + Thread.CurrentThread.Name + "': " + ex.ToString());
                }
            });

            thread.Name = name;

            // DEBUG: You can change to normal thread to find out deadlocks (https://msdn.microsoft.com/en-us/library/windows/desktop/ms681958.aspx)
            thread.IsBackground = true;

            // Apartment state can only be set before Start; Unknown leaves the default.
            if (apartmentState != ApartmentState.Unknown) thread.SetApartmentState(apartmentState);
            thread.Start();

            return thread;
        }

        /// <summary>
        /// Returns only after handler has finished or thrown on the new thread, so whatever it sets
        /// up exists when the caller continues; the thread then serves dispatcher work until its
        /// dispatcher shuts down.
        /// </summary>
        public static Thread StartNewWithDispatcherBackground(string name, Action handler = null, ApartmentState apartmentState = ApartmentState.Unknown)
        {
            var signal = new AutoResetEvent(false);
            var thread = new Thread(() =>
            {
                var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

                // Handle dispatcher exceptions
                dispatcher.UnhandledException += (sender, e) =>
                {
                    // Marking exceptions handled keeps Dispatcher.Run going after a failing
                    // operation.
                    e.Handled = true;

                    Logger.LogUnexpected("Dispatcher exception in thread '" + e.Dispatcher.Thread.Name + "': " + e.Exception.ToString());
                };

                // Run thread handler
                try
                {
                    if (handler != null) handler();
                }
                catch (Exception ex)
                {
                    Logger.LogUnexpected("Exception in thread start '" + Thread.CurrentThread.Name + "': " + ex.ToString());
                }

                // Set even when handler threw, so the waiting caller is released.
                signal.Set();

                // Run dispatcher
                var dispatcherRestartRequired = true;
                // An exception escaping Run is logged and Run starts again; the loop ends only
                // when Run returns normally.
                while (dispatcherRestartRequired)
                {
                    try { System.Windows.Threading.Dispatcher.Run(); dispatcherRestartRequired = false; }
                    catch (Exception ex)
                    {
                        Logger.LogUnexpected("Exception in thread '" + Thread.CurrentThread.Name + "': " + ex.ToString());
                    }
                }
            });

            thread.Name = name;

            // DEBUG: You can change to normal thread to find out deadlocks (https://msdn.microsoft.com/en-us/library/windows/desktop/ms681958.aspx)
            thread.IsBackground = true;

            if (apartmentState != ApartmentState.Unknown) thread.SetApartmentState(apartmentState);
            thread.Start();

            signal.WaitOne();
            // The thread no longer uses the signal once it has set it.
            signal.Dispose();

            return thread;
        }
    }
}
