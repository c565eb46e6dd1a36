using System;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Threading;
using log4net;
using Server.Properties;

namespace Server.Process
{
    /// <summary>
    /// Handles unhandled application exceptions.
    /// </summary>
    public static class ExceptionHandler
    {
        /// <summary>
        /// Initializes unhandled exceptions handling.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, ControlAppDomain = true)]
        public static void InitializeUnhandledExceptions()
        {
            log.Debug("InitializeUnhandledExceptions");
            // This catches exceptions on the UI thread only. They can be marked handled, which
            // keeps the process alive.
            Application.Current.DispatcherUnhandledException += DispatcherException;
            // This catches exceptions from any thread. The runtime still terminates the process
            // after this handler returns.
            AppDomain.CurrentDomain.UnhandledException += DomainException;
        }

        /// <summary>
        /// Displays an error message to the user.
        /// </summary>
        private static void DisplayErrorMessage()
        {
            // The dialog is informational. Either answer ends in shutdown, and the answer only
            // changes the log level.
            string caption = Resources.ExceptionHandler_AppCrashTitle;
            string messageText = Resources.ExceptionHandler_AppCrashMessage;

            // We might not have a main window...
            MessageBoxResult result = (Application.Current.MainWindow != null) ?
                MessageBox.Show(Application.Current.MainWindow, messageText, caption,
                MessageBoxButton.YesNo, MessageBoxImage.Hand) :
                MessageBox.Show(messageText, caption, MessageBoxButton.YesNo, MessageBoxImage.Hand);

            if (result == MessageBoxResult.Yes)
            {
                log.Fatal("Shutting down application due to unhandled exception.");
            }
            else
            {
                log.Error("Shutting down application due to unhandled exception.");
            }

            // Shutdown happens whatever the user answered.
            Application.Current.Shutdown();
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(ExceptionHandler));

        /// <summary>
        /// Called when an unhandled exception in the UI thread occurs.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private static void DispatcherException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            log.ErrorFormat("ExceptionHandler - Unhandled UI exception: {0}", e.Exception);
            DisplayErrorMessage();

            // Prevent application from crashing.
            e.Handled = true;
        }

        /// <summary>
        /// Called when an unhandled exception occurs.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private static void DomainException(object sender, UnhandledExceptionEventArgs e)
        {
            log.ErrorFormat("Unhandled appdomain exception: {0}", e.ExceptionObject);
            // The handler may run on a non-UI thread, so the dialog and Shutdown are marshalled to
            // the dispatcher thread, which blocks until the dialog closes.
            Application.Current.Dispatcher.Invoke(DisplayErrorMessage);
        }
    }
}
