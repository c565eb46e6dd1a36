using System;
using System.Windows;
using System.Windows.Forms;
using log4net;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Graphics = System.Drawing.Graphics;
using Icon = System.Drawing.Icon;

namespace Server.UI
{
    /// <summary>
    /// Tray notification icon wrapper for Wpf.
    /// </summary>
    internal class NotifyIconWrapper : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(NotifyIconWrapper));
        private NotifyIcon notifyIcon;
        private Window owner;
        private WindowState windowState;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyIconWrapper"/> class.
        /// </summary>
        /// <param name="owner">The window owning this icon.</param>
        internal NotifyIconWrapper(Window owner)
        {
            this.owner = owner;
            owner.Closing += Owner_Closing;
            owner.StateChanged += Owner_StateChanged;
            owner.IsVisibleChanged += Owner_IsVisibleChanged;

            notifyIcon = new NotifyIcon();
            notifyIcon.Click += NotifyIcon_Click;
        }

        internal string Text
        {
            get { return notifyIcon.Text; }
            set { notifyIcon.Text = value; }
        }

        internal string BalloonTipTitle
        {
            get { return notifyIcon.BalloonTipTitle; }
            set { notifyIcon.BalloonTipTitle = value; }
        }

        internal string BalloonTipText
        {
            get { return notifyIcon.BalloonTipText; }
            set { notifyIcon.BalloonTipText = value; }
        }

        internal Icon Icon
        {
            get { return notifyIcon.Icon; }
            set { notifyIcon.Icon = value; }
        }

        /// <summary>
        /// Checks and updates tray icon visibility.
        /// </summary>
        private void CheckTrayIcon()
        {
            ShowTrayIcon(!owner.IsVisible);
        }

        /// <summary>
        /// Shows or hides the tray icon.
        /// </summary>
        /// <param name="show"><c>true</c> if the icon should be visible.</param>
        private void ShowTrayIcon(bool show)
        {
            if (notifyIcon != null)
            {
                log.Debug("ShowTrayIcon - " + show);
                notifyIcon.Visible = show;
            }
        }

        #region Window and tray event handlers
        /// <summary>
        /// Releases resources when window is closing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void Owner_Closing(object sender, System.ComponentModel.CancelEventArgs args)
        {
            log.Debug("Owner_Closing");
            if (notifyIcon != null)
            {
                notifyIcon.Dispose();
                notifyIcon = null;
            }
        }

        /// <summary>
        /// Handles when the window state changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void Owner_StateChanged(object sender, EventArgs args)
        {
            if (owner.WindowState == WindowState.Minimized)
            {
                log.Debug("Owner_StateChanged - Hide");
                owner.Hide();

                if (notifyIcon != null)
                {
                    notifyIcon.ShowBalloonTip(50);
                }
            }
            else
            {
                log.Debug("Owner_StateChanged - " + owner.WindowState);
                windowState = owner.WindowState;
            }
        }

        /// <summary>
        /// Handles the window's IsVisibleChanged event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private void Owner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            CheckTrayIcon();
        }

        /// <summary>
        /// Restores window to memorized state when tray icon is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            log.Info("Control event - Clicked notify icon, show window");
            owner.Show();
            owner.WindowState = windowState;
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// Indicates whether is unmanaged and managed resources should be disposed (true),
        /// or only unmanaged resources (false).
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && notifyIcon != null)
            {
                // Free other state (managed objects).
                notifyIcon.Dispose();
            }
        }

        /// <summary>
        /// Releases unmanaged and managed resources.
        /// </summary>
        public void Dispose()
        {
            // Call the virtual method specifying we want to dispose all resources.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
