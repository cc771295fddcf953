using System.Windows;
using Camel.Setting;
using Camel.ViewModel;

namespace Camel
{
    /// <summary>
    /// Preferences: the two update notices (kept by AppSetting) and the device's power
    /// management, which is sent to the device when the box is clicked.
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
            UpdatePanel.DataContext = AppSetting.Instance();
        }
    }
}
