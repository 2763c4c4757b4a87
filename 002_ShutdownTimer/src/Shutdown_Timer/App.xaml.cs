/*
 * Hooks the WPF dispatcher so an unhandled UI-thread exception hides the main window and opens a
 * modal crash report listing time, OS version, message, inner exception and stack trace.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Shutdown_Timer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // One subscription, so one crash shows one report.
            this.Dispatcher.UnhandledException += OnUnhandledException;
        }

        private void OnUnhandledException(object sender,
                                          System.Windows.Threading.DispatcherUnhandledExceptionEventArgs eventArgs)
        {
            Application.Current.MainWindow.Hide();
            ProgramCrashed Error = new ProgramCrashed();
            Error.textError.Text = "Error Reported on: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + Environment.NewLine +
                "Operating System: " + Environment.OSVersion + Environment.NewLine + Environment.NewLine +
                "Error Message: " + eventArgs.Exception.Message + Environment.NewLine +
                "Inner Exception: " + eventArgs.Exception.InnerException + Environment.NewLine +
                "Stack Trace: " + eventArgs.Exception.StackTrace;
            Error.ShowDialog();
            // Set only after the modal report closes, so WPF does not end the process for this
            // exception.
            eventArgs.Handled = true;
        }
    }
}
