/*
 * Settings dialog that exposes the port, HTTPS and authentication flags as dependency properties
 * for binding from XAML and for the code that opens it. The OK handler accepts the dialog only
 * when the port text box has no validation error at that moment.
 */
namespace Server.UI {
    using System.Windows;
    using System.Windows.Controls;

    using log4net;

    /// <summary>
    /// Interaction logic for ServerWindow.xaml
    /// </summary>
    public partial class ServerWindow : Window {
        private static readonly ILog log = LogManager.GetLogger(typeof(ServerWindow));

        /// <summary>
        /// Each registered property backs a CLR wrapper below, and the wrappers only call GetValue
        /// and SetValue, so bindings that bypass them see the same values.
        /// </summary>
        public static readonly DependencyProperty PortProperty = DependencyProperty.Register(
            "Port",
            typeof(int),
            typeof(ServerWindow));

        public static readonly DependencyProperty IsUsingHttpsProperty = DependencyProperty.Register(
            "IsUsingHttps",
            typeof(bool),
            typeof(ServerWindow));

        public static readonly DependencyProperty IsUsingAuthenticationProperty = DependencyProperty.Register(
            "IsUsingAuthentication",
            typeof(bool),
            typeof(ServerWindow));

        public ServerWindow()
        {
            InitializeComponent();
        }

        public int Port
        {
            get
            {
                return (int)this.GetValue(PortProperty);
            }

            set
            {
                this.SetValue(PortProperty, value);
            }
        }

        public bool IsUsingHttps
        {
            get
            {
                return (bool)this.GetValue(IsUsingHttpsProperty);
            }

            set
            {
                this.SetValue(IsUsingHttpsProperty, value);
            }
        }

        public bool IsUsingAuthentication
        {
            get
            {
                return (bool)this.GetValue(IsUsingAuthenticationProperty);
            }

            set
            {
                this.SetValue(IsUsingAuthenticationProperty, value);
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Only the port box is checked, and an invalid port leaves the dialog open with no
            // result set; the other settings are not validated here.
            bool isValid = !Validation.GetHasError(TextBoxPort);
            if (isValid)
            {
                log.Info("Control event - Clicked OK");
                DialogResult = true;
            }
        }
    }
}
