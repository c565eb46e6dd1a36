/*
 * Modal dialog that runs a MusicImporter over the folders in its Folders property and shows the
 * importer's progress through bound Status and Progress values. The constructor subscribes to the
 * importer's events, OnLoaded starts the asynchronous import, and the two handlers marshal each
 * event onto the UI thread through the Dispatcher. Completion sets DialogResult to true, which
 * closes the window; until then OnClosing refuses to close it.
 */
namespace Server.UI {
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    using log4net;

    using Process;

    /// <summary>
    /// Interaction logic for MusicScanWindow.xaml
    /// </summary>
    public partial class MusicScanWindow : Window {
        private static readonly ILog log = LogManager.GetLogger(typeof(MusicScanWindow));

        public static readonly DependencyProperty FoldersProperty = DependencyProperty.Register(
         "Folders",
         typeof(ObservableCollection<string>),
         typeof(MusicScanWindow));

        /// <summary>
        /// These are private dependency properties, so the XAML can bind to the status text and
        /// percentage while only this class sets them.
        /// </summary>
        private static readonly DependencyProperty StatusProperty = DependencyProperty.Register(
         "Status",
         typeof(string),
         typeof(MusicScanWindow));

        private static readonly DependencyProperty ProgressProperty = DependencyProperty.Register(
         "Progress",
         typeof(int),
         typeof(MusicScanWindow));

        private readonly MusicImporter musicImporter;

        public MusicScanWindow() {
            InitializeComponent();
            musicImporter = new MusicImporter();
            musicImporter.ProgressChanged += UpdateFromFoldersProgressChanged;
            musicImporter.Completed += UpdateFromFoldersCompleted;
        }

        public ObservableCollection<string> Folders {
            get {
                return (ObservableCollection<string>)this.GetValue(FoldersProperty);
            }

            set {
                this.SetValue(FoldersProperty, value);
            }
        }

        private string Status {
            get {
                return (string)this.GetValue(StatusProperty);
            }

            set {
                this.SetValue(StatusProperty, value);
            }
        }

        private int Progress {
            get {
                return (int)this.GetValue(ProgressProperty);
            }

            set {
                this.SetValue(ProgressProperty, value);
            }
        }

        private void UpdateFromFoldersProgressChanged(object sender, ProgressChangedEventArgs e) {
            // Invoke is synchronous, so the importer's thread waits until the UI has applied each
            // update; UserState must be non-null or ToString throws.
            this.Dispatcher.Invoke(
            DispatcherPriority.Normal,
            new ThreadStart(
               delegate {
                  log.DebugFormat("UpdateFromFoldersProgressChanged - '{0}': '{1}'", e.ProgressPercentage, e.UserState);
                  Status = e.UserState.ToString();
                  Progress = e.ProgressPercentage;
               }));
        }

        private void UpdateFromFoldersCompleted(object sender, AsyncCompletedEventArgs e) {
            this.Dispatcher.Invoke(
            DispatcherPriority.Normal,
            new ThreadStart(
               delegate {
                  log.Debug("UpdateFromFoldersCompleted - Closing dialog");
                  // On a window shown with ShowDialog, setting DialogResult closes it, and the
                  // non-null value lets OnClosing allow the close.
                  DialogResult = true;
               }));
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            log.Debug("OnLoaded");
            musicImporter.UpdateFromFoldersAsync(Folders);
        }

        private void OnClosing(object sender, CancelEventArgs e) {
            // Closing, including by the user, is blocked while DialogResult is still null, which
            // lasts until the import has completed.
            e.Cancel = !DialogResult.HasValue;
        }
    }
}
