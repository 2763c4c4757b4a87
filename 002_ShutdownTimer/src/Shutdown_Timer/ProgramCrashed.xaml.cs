/*
 * A crash report window that centres on its owner and closes itself through the windowClose
 * handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace Shutdown_Timer
{
    /// <summary>
    /// Interaction logic for ProgramCrashed.xaml
    /// </summary>
    public partial class ProgramCrashed : Window
    {
        public ProgramCrashed()
        {
            // This is set before InitializeComponent, so any WindowStartupLocation given in the
            // XAML would override it.
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            InitializeComponent();
        }

        private void windowClose(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
