/*
 * Shows a dialog announcing an application or firmware update, with a link to the download page
 * and a checkbox that turns off future notices of that kind. The checkbox Tag records which kind
 * the window was built for, so one Checked handler can write back the matching AppSetting flag. A
 * checked box means notices are off, so each flag is stored and shown inverted.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Resources;
using System.Windows.Markup;
using Camel.Setting;
using Camel.Resource;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
namespace Camel
{
    /// <summary>
    /// UpdateNotificationWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class UpdateNotificationWindow : Window
    {
        public UpdateNotificationWindow()
        {
            InitializeComponent();
        }

        public UpdateNotificationWindow(UpdateWindowType type) {
            InitializeComponent();

            // Any type other than Firmware gets the application texts and setting.
            if (type == UpdateWindowType.Firmware) {
                InitFirmwareUpdateNotificationWindow();
            } else {
                InitAppUpdateNotificationWindow();
            }

            double screenWidth  = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;

            // Centering uses MainPanel's width and height on the primary screen, so it only
            // centers correctly when MainPanel has explicit sizes.
            Left = (screenWidth - MainPanel.Width) / 2;
            Top  = (screenHeight - MainPanel.Height) / 2;
        }

        private void InitAppUpdateNotificationWindow() {
            Title = LocalizeString.AppUpdateTitle;
            DescriptionText.Text = LocalizeString.AppUpdateDescription;
            UrlTextBox.Text = "";

            // The Run is tagged so UrlClicked can pick out which inline holds the address to open.
            Hyperlink link = new Hyperlink(new Run("http://www.vendor.example/downloads/uac-8/software/") { Tag = "Run"});
            link.Click += UrlClicked;
            UrlTextBox.Inlines.Add(link);
            DontShowCheckBox.Tag       = "App";
            // The box shows the inverse of the enabled flag: checked means do not show again.
            DontShowCheckBox.IsChecked = !AppSetting.Instance().IsApplicationUpdateNotificationEnabled;
        }

        private void InitFirmwareUpdateNotificationWindow() {
            Title = LocalizeString.FirmwareUpdateTitle;
            DescriptionText.Text = LocalizeString.FirmwareUpdateDescription;
            UrlTextBox.Text = "";
            Hyperlink link = new Hyperlink(new Run("http://www.vendor.example/downloads/uac-8/software/") { Tag = "Run"});
            link.Click += UrlClicked;
            UrlTextBox.Inlines.Add(link);
            DontShowCheckBox.Tag       = "Firmware";
            DontShowCheckBox.IsChecked = !AppSetting.Instance().IsFirmwareUpdateNotificationEnabled;
        }

        private void AppUpdateChecked(object sender, RoutedEventArgs e) {
            bool? value = DontShowCheckBox.IsChecked;
            // An indeterminate (null) state changes neither setting.
            if (value != null) {
                // The Tag set during initialization selects the flag; anything but "Firmware"
                // updates the application flag.
                if ((string)DontShowCheckBox.Tag == "Firmware") {
                    AppSetting.Instance().IsFirmwareUpdateNotificationEnabled = !value.Value;
                } else {
                    AppSetting.Instance().IsApplicationUpdateNotificationEnabled = !value.Value;
                }
            }
        }

        private void UrlClicked(object sender, RoutedEventArgs e) {
            try {
                foreach (var node in (sender as Hyperlink).Inlines) {
                    if ((node.Tag as string) == "Run") {
                        // The Run's text is handed to the shell to open; any failure, including a
                        // sender that is not a Hyperlink, is swallowed.
                        Process.Start((node as Run).Text);
                    }
                }
            } catch {}
        }
    }
    
}
