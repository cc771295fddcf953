using System.Windows;
using Camel.ViewModel;

namespace Camel
{
    /// <summary>
    /// Shows the application's name, version and copyright, and the connected device's version
    /// (empty without a device).
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }
    }
}
