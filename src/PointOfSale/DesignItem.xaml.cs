/*
 * The admin panel's window. It is handed the registration state, the activation keys and the main's
 * code for remotes, and shows whether the program is registered and that code. When it closes, it
 * enables the main window's Go to Admin button again.
 */
using System.Windows;

namespace PointOfSale
{
    public partial class DesignItem : Window
    {
        public bool semiRegistration;
        public bool fullRegistration;
        public int activationKey1;
        public int activationKey2;
        public int activationKey3;
        public int activationKey4;
        public string networkKey;

        public DesignItem()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblRegistration.Text = semiRegistration ? Properties.Resources.registered : Properties.Resources.unregistered;
            lblNetworkKey.Text = Properties.Resources.remotePOS + ": " + networkKey;
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            ((MainPOS)Application.Current.MainWindow).btnTableLayoutGotoAdmin.IsEnabled = true;
        }
    }
}
