using System.Windows;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using log4net;
using Server.Properties;

namespace Server.UI
{
    /// <summary>
    /// Interaction logic for FoldersWindow.xaml
    /// </summary>
    public partial class FoldersWindow
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(FoldersWindow));
        public static readonly DependencyProperty FoldersProperty =
            DependencyProperty.Register("Folders", typeof(ObservableCollection<string>), typeof(FoldersWindow));

        /// <summary>
        /// Initializes a new instance of the <see cref="FoldersWindow" /> class.
        /// </summary>
        public FoldersWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the folders.
        /// </summary>
        /// <value>The folders.</value>
        public ObservableCollection<string> Folders
        {
            get { return (ObservableCollection<string>)GetValue(FoldersProperty); }
            set { SetValue(FoldersProperty, value); }
        }

        /// <summary>
        /// Executes the adding folder to the list.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void ExecuteAdd(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            log.Info("Control event - Clicked adding new path");
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = Settings.Default.LastAddedFolder;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    log.InfoFormat("Control event - Adding new path: '{0}'", dialog.SelectedPath);
                    Folders.Add(dialog.SelectedPath);
                    Settings.Default.LastAddedFolder = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Executes removing folder from the list.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void ExecuteRemove(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            log.Info("Control event - Clicked removing selected paths");
            while (ListBoxFolders.SelectedItems.Count > 0)
            {
                log.InfoFormat("Control event - Removing path: '{0}'", ListBoxFolders.SelectedItem);
                Folders.Remove((string)ListBoxFolders.SelectedItem);
            }
        }

        /// <summary>
        /// Determines whether removing folder is allowed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        private void CanExecuteRemove(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ListBoxFolders.SelectedItems.Count > 0;
            e.Handled = true;
        }

        /// <summary>
        /// Closes the window to signal changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Control event - Clicked OK");
            DialogResult = true;
        }
    }
}
