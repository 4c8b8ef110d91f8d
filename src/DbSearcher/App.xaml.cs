/*
 * Sends any exception left unhandled on the WPF dispatcher to the Connector logger and a message
 * box. When the application object is built, it also sets that logger's file and trace level from
 * user settings.
 */
using System;
using System.Windows;
using System.Diagnostics;

namespace DBSearch {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application {
        public App() {
            // Hooking the handler and setting up the logger in the constructor, before any window
            // opens, covers failures from startup on.
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            Connector.Logger.FileName = DBSearch.Properties.Settings.Default.LogfilePath;
            Connector.Logger.TraceLevel = DBSearch.Properties.Settings.Default.LogLevel;
        }

        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            string errMsg = Connector.Logger.CreateExceptionMessage(e.Exception);

            Connector.Logger.LogError(errMsg);
            MessageBox.Show("The following error occoures:\n" + errMsg, "Error!");
            // Marking the exception handled keeps the application running after the message box
            // closes.
            e.Handled = true;
        }
    }
}
