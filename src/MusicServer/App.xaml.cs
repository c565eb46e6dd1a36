using System.Windows;
using log4net;
using Server.Database;
using Server.Logging;
using Server.Process;

namespace Server
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(App));

        /// <summary>
        /// Initializes logging and exception handling, creates the music database when it is missing,
        /// and shows the main window.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.StartupEventArgs"/> instance containing the event data.</param>
        private void OnStartup(object sender, StartupEventArgs e)
        {
            Log4NetConfiguration.Initialize();
            ExceptionHandler.InitializeUnhandledExceptions();

            using (var db = new MusicDBDataContext())
            {
                if (!db.DatabaseExists())
                {
                    log.Info("OnStartup - Creating music database");
                    db.CreateDatabase();
                }
            }

            new MainWindow().Show();
        }
    }
}
