using System;
using System.IO;
using System.Windows;

namespace Shutdown_Timer
{
    /// <summary>
    /// Interaction logic for License.xaml
    /// </summary>
    public partial class License : Window
    {
        /// <summary>
        /// Reference to MainWindow Class.
        /// </summary>
        public MainWindow MainWindow { private get; set; }

        public License()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The window is shown again later, so closing only hides it.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }

        /// <summary>
        /// Hands the key to the validator; a valid key is stored in the license file.
        /// </summary>
        private void btnActivateLicense_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.SetSerial(textSerial.Text);

            if (MainWindow.CheckTextHandlerState(MainWindow.Watcher))
            {
                try
                {
                    File.WriteAllText(MainWindow.LicensePath, textSerial.Text);
                    MessageBox.Show("Thank you, Shutdown Timer has been activated.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("The license key is not valid.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
