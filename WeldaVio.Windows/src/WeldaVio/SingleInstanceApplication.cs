using System;
using System.Windows;

namespace WeldaVio
{
    /// <summary>
    /// The program's WPF application: it holds the shared resources and the main window, and
    /// passes a later launch's argument to it.
    /// </summary>
    public class SingleInstanceApplication : Application
    {
        private MainWindow _mainWindow;

        public SingleInstanceApplication()
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            foreach (var dictionary in new[] { "VectorImages.xaml", "Brushes.xaml" })
                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/WeldaVio.Xaml.Elements;component/Themes/Resources/" + dictionary) });
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            _mainWindow = new MainWindow();
        }

        public void Activate(string commandLine)
        {
            Dispatcher.Invoke(new Action(() => _mainWindow.Activate(commandLine)));
        }
    }
}
