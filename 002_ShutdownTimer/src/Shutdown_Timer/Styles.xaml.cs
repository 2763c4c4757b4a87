using System.Windows;

namespace Shutdown_Timer
{
    /// <summary>
    /// Interaction logic for Styles.xaml
    /// </summary>
    public partial class Styles : ResourceDictionary
    {
        public Styles()
        {
            // Loads the dictionary's XAML resources; without it the dictionary stays empty.
            InitializeComponent();
        }
    }
}
