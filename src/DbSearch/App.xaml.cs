/*
 * Reports any exception that escapes code run on the UI dispatcher in an error message box.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace DbSearch
{
    public partial class App
    {
        public App()
        {
            Dispatcher.UnhandledException += OnDispatcherUnhandledException;
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled stays false, so the default unhandled-exception behavior still follows once
            // the box is closed.
            MessageBox.Show(string.Format("An unhandled exception occurred: {0}", e.Exception.Message), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
