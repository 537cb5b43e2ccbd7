using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows;
using WeldaVio.Resources;

namespace WeldaVio.Helpers
{
    /// <summary>
    /// Runs the profile changes of the menus one after another on a worker thread, so that the
    /// windows stay responsive; profileWorkRunning is true while one runs. A failure is shown
    /// over the window that asked for the change.
    /// </summary>
    public static class ProfileWorkHandler
    {
        public static volatile bool profileWorkRunning;

        private static BlockingCollection<Tuple<Action, Window>> _work;
        private static Thread _worker;

        public static void Init()
        {
            if (_worker != null)
                return;
            _work = new BlockingCollection<Tuple<Action, Window>>();
            _worker = new Thread(Work) { IsBackground = true, Name = "ProfileWork" };
            _worker.Start();
        }

        public static void Close()
        {
            _work?.CompleteAdding();
            _worker = null;
        }

        public static void PerformProfileWork(Action work, Window owner)
        {
            profileWorkRunning = true;
            _work.Add(Tuple.Create(work, owner));
        }

        private static void Work()
        {
            foreach (var item in _work.GetConsumingEnumerable())
            {
                profileWorkRunning = true;
                try
                {
                    item.Item1();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "Profile work failed.");
                    item.Item2?.Dispatcher.BeginInvoke(new Action(() =>
                        MessageBox.Show(item.Item2, Translations.There_was_an_error_please_try_again, Translations.Error)));
                }
                finally
                {
                    profileWorkRunning = _work.Count > 0;
                }
            }
        }
    }
}
