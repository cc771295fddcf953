using System.Windows;
using Camel.Resource;

namespace Camel.Alert
{
    /// <summary>
    /// Error messages shown to the user. Each one is a modal message box with the Error caption,
    /// so callers must be on the UI thread.
    /// </summary>
    public static class Alert
    {
        public static void ShowParamFileBroken() { Show(LocalizeString.ParamFileBroken); }
        public static void ShowFailedToConnectDevice() { Show(LocalizeString.FailedToConnectDevice); }
        public static void ShowConnectionErrorOccurred() { Show(LocalizeString.ConnectionErrorOccurred); }
        public static void ShowDeviceNotConnected() { Show(LocalizeString.DeviceNotConnected); }
        public static void ShowFailedToReadParamFile() { Show(LocalizeString.FailedToReadParamFile); }
        public static void ShowFileBroken() { Show(LocalizeString.FileBroken); }
        public static void ShowFailedToWriteFile() { Show(LocalizeString.FailedToWriteFile); }
        /// <summary>
        /// The method says Param, the text's key says Parm.
        /// </summary>
        public static void ShowFailedToWriteParamFile() { Show(LocalizeString.FailedToWriteParmFile); }

        private static void Show(string text)
        {
            MessageBox.Show(text, LocalizeString.Error, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
