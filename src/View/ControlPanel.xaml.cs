using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Camel.Converter;
using Camel.ViewModel;

namespace Camel.View
{
    /// <summary>
    /// The page MainWindow shows in mainFrame: the six sections and the controls no section holds.
    /// Its MaxWidth follows MainViewModel.Panel, and the window follows the page.
    /// </summary>
    public partial class ControlPanel : Page, IControlPanel
    {
        public ControlPanel()
        {
            InitializeComponent();

            // A Frame does not pass its DataContext on to the page, so the page sets its own.
            DataContext = MainViewModel.Instance;
            MaxWidth = DataConverter.ConvertStateToWidth(MainViewModel.Instance.Panel);
            MainViewModel.Instance.PropertyChanged += MainViewModel_PropertyChanged;
        }

        /// <summary>
        /// MainWindow sizes itself from the page only when it navigates, so a panel change resizes
        /// it here, opening at the new full width as the first navigation does.
        /// </summary>
        private void MainViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Panel")
                return;

            MaxWidth = DataConverter.ConvertStateToWidth(MainViewModel.Instance.Panel);
            MainWindow window = Application.Current.MainWindow as MainWindow;
            if (window != null)
            {
                window.UpdateMaxWindowSize(this);
                window.Width = window.MaxWidth;
            }
        }

        /// <summary>
        /// The sections keep their own layout whatever the window's size.
        /// </summary>
        public void WindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void CopyMixToButton_Click(object sender, RoutedEventArgs e)
        {
            new CopyMixToWindow().ShowDialog();
        }

        /// <summary>
        /// Only a choice that differs from the stored number is sent, so the binding's own updates
        /// (the first load, a value from the device) are not sent back.
        /// </summary>
        private void Phone2Selector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int number = ((ComboBox)sender).SelectedIndex;
            if (number >= 0 && number != MainViewModel.Instance.Phone2AssignedNumber)
                MainViewModel.Instance.Phone2AssignCommand.Execute(number);
        }
    }
}
