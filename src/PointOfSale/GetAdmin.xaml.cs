/*
 * Asks the user for Windows administrator rights. On load it fills the title, message and button
 * text from resources; the button relaunches this executable elevated and, once that start has
 * begun, shuts the application down; closing the window by any means also ends the application.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace PointOfSale
{
    /// <summary>
    /// Interaction logic for GetAdmin.xaml
    /// </summary>
    public partial class GetAdmin : Window
    {
        public GetAdmin()
        {
            InitializeComponent();
        }

        private void GetNames()
        {
            Title = Properties.Resources.configuration;
            lblProgramWillRestart.Text = Properties.Resources.windowsPremission;
            btnGetAdmin.Content = Properties.Resources.continueAndGrant;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GetNames();
        }

        private void btnGetAdmin_Click(object sender, RoutedEventArgs e)
        {
            // Shut down only when the elevated start began; a refused prompt leaves this window
            // open to try again or close.
            if (RunElevated(System.Windows.Forms.Application.ExecutablePath))
                Application.Current.Shutdown();
        }

        static bool RunElevated(string fileName)
        {
            var processInfo = new ProcessStartInfo();
            // The "runas" verb makes the shell ask for administrator rights before starting the
            // file.
            processInfo.Verb = "runas";
            processInfo.FileName = fileName;
            try
            {
                Process.Start(processInfo);
                return true;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Process.Start throws Win32Exception when the elevation prompt is cancelled or
                // the start fails; that case is reported as false.
                return false;
            }

        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
