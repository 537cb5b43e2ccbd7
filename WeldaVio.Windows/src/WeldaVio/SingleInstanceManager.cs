/*
 * Keeps a single running instance through the Visual Basic application model. The first launch
 * creates and runs the WPF application. Each later launch is routed into the first process, and
 * its first command-line argument is passed to that application's Activate.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;

namespace WeldaVio
{
    public class SingleInstanceManager : WindowsFormsApplicationBase
    {
        private SingleInstanceApplication _application;
        private System.Collections.ObjectModel.ReadOnlyCollection<string> _commandLine;
        
        public SingleInstanceManager()
        {
            IsSingleInstance = true;
        }
        
        /// <summary>
        /// Returning false tells the base class not to continue its own startup once Run returns.
        /// </summary>
        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            // First time _application is launched
            _commandLine = eventArgs.CommandLine;
            _application = new SingleInstanceApplication();
            _application.Run();
            return false;
        }

        protected override bool OnUnhandledException(Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs e)
        {
            return base.OnUnhandledException(e);
        }
        
        /// <summary>
        /// This runs in the first process. Here CommandLine excludes the executable, so index 0 is
        /// the first real argument.
        /// </summary>
        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            // Subsequent launches
            base.OnStartupNextInstance(eventArgs);
            _commandLine = eventArgs.CommandLine;
            if (_commandLine.Count > 0)
            {
                string commandLine = _commandLine[0].ToString();
                _application.Activate(commandLine);
            }
        }
    }
}
