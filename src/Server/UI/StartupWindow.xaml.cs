using System;
using log4net;
using Server.Properties;
using Server.Service;

namespace Server.UI
{
    /// <summary>
    /// Interaction logic for StartupWindow.xaml
    /// </summary>
    public partial class StartupWindow
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(StartupWindow));

        /// <summary>
        /// Initializes a new instance of the <see cref="StartupWindow" /> class.
        /// </summary>
        public StartupWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the service host, started with the server settings.
        /// </summary>
        /// <value>The service host.</value>
        internal Host ServiceHost { get; private set; }

        /// <summary>
        /// Starts the service host once the window shows, and closes with whether it started.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnContentRendered(object sender, EventArgs e)
        {
            log.Debug("OnContentRendered - Starting service host");
            ServiceHost = new Host
            {
                ServerPort = Settings.Default.ServicePort,
                IsHttpsEnabled = Settings.Default.HttpsEnabled,
                IsRequiringAuthentication = Settings.Default.RequireAuthentication
            };
            DialogResult = ServiceHost.Start();
        }
    }
}
