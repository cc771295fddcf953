using System.Windows;
using Camel.ViewModel;

namespace Camel
{
    /// <summary>
    /// Lists the other output buses. OK hands this window to MainViewModel.CopyMixToCommand,
    /// which copies the current bus's mix to the one selected and closes the window; with nothing
    /// selected it stays open.
    /// </summary>
    public partial class CopyMixToWindow : Window
    {
        public CopyMixToWindow()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
            // Owned by the main window, so MainViewModel.CloseDialogs closes it on a disconnect.
            Owner = Application.Current.MainWindow;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
