/*
 * Hosts the server's main window. On load it shows a startup dialog that supplies the service
 * host, subscribes to audit messages and starts the Amazon art service. On close it stops both and
 * saves settings. Click handlers open modal dialogs that read from and write back to
 * Settings.Default. Audit lines are marshalled to the dispatcher and kept as a newest-first list.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Server.Process;
using Server.Process.Amazon;
using Server.Service;
using Server.Properties;
using Server.UI;

namespace Server
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            // InitializeComponent runs first so that any Title set in XAML is in place when it is
            // copied to the tray icon's tooltip and balloon title.
            InitializeComponent();

            // Set up NotifyIcon
            NotifyIconWrapper notifyIcon = new NotifyIconWrapper(this);
            notifyIcon.Text = Title;
            notifyIcon.Icon = Properties.Resources.AppIcon;
            notifyIcon.BalloonTipTitle = Title;
            notifyIcon.BalloonTipText = Properties.Resources.MainWindow_BalloonTipText;
        }

        /// <summary>
        /// Prepares saved folders for the editor and drops any that no longer exist on disk. For
        /// example, saved {A, B} with B deleted yields {A}. A null collection gives an empty list.
        /// </summary>
        private static ObservableCollection<string> ConvertDirectories(StringCollection source)
        {
            ObservableCollection<string> destination = new ObservableCollection<string>();
            if (source != null)
            {
                foreach (string directory in source)
                {
                    if (Directory.Exists(directory))
                    {
                        destination.Add(directory);
                    }
                }
            }
            return destination;
        }

        /// <summary>
        /// Copies the edited folders back verbatim, without checking whether they exist. Null again
        /// gives an empty collection.
        /// </summary>
        private static StringCollection ConvertDirectories(ObservableCollection<string> source)
        {
            StringCollection destination = new StringCollection();
            if (source != null)
            {
                foreach (string directory in source)
                {
                    destination.Add(directory);
                }
            }
            return destination;
        }

        #region UI Event handlers

        /// <summary>
        /// Folders are saved and rescanned only when the dialog is confirmed. The Amazon service is
        /// stopped while the modal scan runs. Start is called afterwards whether or not the dialog
        /// was confirmed.
        /// </summary>
        private void Library_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Control event - Clicked on library settings");
            FoldersWindow folderWindow = new FoldersWindow {Owner = this, Folders = ConvertDirectories(Settings.Default.Library_Folders)};
            if (folderWindow.ShowDialog() == true)
            {
                Settings.Default.Library_Folders = ConvertDirectories(folderWindow.Folders);
                AmazonWebService.Stop();
                MusicScanWindow scanWindow = new MusicScanWindow { Folders = folderWindow.Folders, Owner = this };
                scanWindow.ShowDialog();
            }
            AmazonWebService.Start();
        }

        /// <summary>
        /// On OK this only writes the port, HTTPS and authentication choices to settings. It does
        /// not touch serviceHost, and the settings reach disk in OnClosed.
        /// </summary>
        private void Server_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Control event - Clicked on server settings");
            ServerWindow serverWindow = new ServerWindow
            {
                Owner = this,
                Port = Properties.Settings.Default.ServicePort,
                IsUsingHttps = Properties.Settings.Default.HttpsEnabled,
                IsUsingAuthentication = Properties.Settings.Default.RequireAuthentication
            };
            if (serverWindow.ShowDialog() == true)
            {
                Properties.Settings.Default.ServicePort = serverWindow.Port;
                Properties.Settings.Default.HttpsEnabled = serverWindow.IsUsingHttps;
                Properties.Settings.Default.RequireAuthentication = serverWindow.IsUsingAuthentication;
            }
        }

        private void Client_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Control event - Clicked to open client in default browser");
            // The client URL is built from the running host's URI, so this relies on serviceHost
            // having been assigned in OnLoaded.
            Shell.Start(serviceHost.ServiceUri + "JukeBox.html", this, Properties.Resources.MainWindow_OpenClientMessage, Properties.Resources.Error);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            log.Debug("OnLoaded");

            // Get service host
            StartupWindow startupWindow = new StartupWindow { Owner = this };
            // The dialog is modal, so the audit subscription and Amazon start happen only after it
            // closes. On a false result, Regex.Unescape turns escape sequences in the resource
            // text into real characters for the message. The window then keeps running with
            // whatever host the dialog returned.
            bool? success = startupWindow.ShowDialog();
            serviceHost = startupWindow.ServiceHost;
            if (!success.Value)
            {
                MessageBox.Show(this, Regex.Unescape(Properties.Resources.AddressAlreadyInUse), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            AuditLog.NewAuditMessage += OnNewAuditLine;

            AmazonWebService.Start();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            log.Debug("OnClosed");
            // serviceHost is null if no host was assigned. Settings are saved last so that changes
            // from the settings dialogs persist.
            if (serviceHost != null)
            {
                serviceHost.Stop();
            }
            AmazonWebService.Stop();

            Settings.Default.Save();
        }

        private void OnNewAuditLine(object sender, AuditLogEventArgs e)
        {
            log.Debug("OnNewAuditLine");
            // The list update is queued on the dispatcher so it runs on the UI thread, whichever
            // thread raised the audit event. Each line goes in at the top. Once the count exceeds
            // activityBacklog, the item at that index (the oldest) is removed. For example, 30
            // items plus a new line makes 31, and index 30 is dropped, leaving 30.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
        {
            log.DebugFormat("OnNewAuditLine - Adding new line: '{0}'", e.Line);
            ActivityListBox.Items.Insert(0, e.Line);

            if (ActivityListBox.Items.Count > activityBacklog)
            {
                log.DebugFormat("OnNewAuditLine - Removing line at index '{0}'", activityBacklog);
                ActivityListBox.Items.RemoveAt(activityBacklog);
            }
        }));
        }

        #endregion

        /// <summary>
        /// Maximum number of lines kept in ActivityListBox.
        /// </summary>
        private const int activityBacklog = 30;

        private Host serviceHost;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(MainWindow));
    }
}
