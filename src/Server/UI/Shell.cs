using System.ComponentModel;
using System.Windows;
using log4net;

namespace Server.UI
{
    /// <summary>
    /// Opens documents and addresses with their default programs.
    /// </summary>
    internal static class Shell
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Shell));

        /// <summary>
        /// Opens an address with its default program, and shows an error message when that fails.
        /// </summary>
        /// <param name="uri">The address.</param>
        /// <param name="owner">The window owning the message box.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="errorCaption">The error caption.</param>
        public static void Start(string uri, Window owner, string errorMessage, string errorCaption)
        {
            try
            {
                log.DebugFormat("Start - Opening '{0}'", uri);
                System.Diagnostics.Process.Start(uri);
            }
            catch (Win32Exception exception)
            {
                log.Error("Start - Unable to open '" + uri + "'", exception);
                MessageBox.Show(owner, errorMessage, errorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
