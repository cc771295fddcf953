/*
 * Hosts the control pages in a frame and wraps them in a window whose height is locked to the
 * shown page and whose maximize box is removed through Win32 window styles. After the window
 * loads, a message hook forwards every device-change message to a static delegate that other code
 * assigns through DetectedDelegate. The Device menu is rebuilt from the MIDI manager's port list
 * each time it opens, and clicking an unchecked entry connects to that port by its list index. The
 * About and Preferences menu items first look for an open window whose Tag matches, so each opens
 * only once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;
using CyvaVik;
using Camel.View;

namespace Camel
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        // Device Change
        private const Int32 WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// Static, so the static WndProc can invoke it; every MainWindow instance shares one
        /// delegate through the DetectedDelegate property.
        /// </summary>
        public delegate void DeviceChangeDetected();
        protected static DeviceChangeDetected detectedDelegate;

        /// <summary>
        /// Assigned only in Window_Loaded, so GetWindowStyle and SetWindowStyle must not be called
        /// before the window has loaded.
        /// </summary>
        private WindowInteropHelper helper;
        private const int GWL_STYLE = -16;
        /// <summary>
        /// Of these style bits, only WS_MAXIMIZEBOX is cleared in Window_Loaded.
        /// </summary>
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_SIZEBOX = 0x40000;

        /// <summary>
        /// The 32-bit entry points are used when IntPtr.Size is 4, and the Ptr variants are used
        /// otherwise.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetWindowLong", CharSet = CharSet.Auto)]
        public static extern int GetWindowLong(HandleRef window, int index);
        [DllImport("user32", EntryPoint = "GetWindowLongPtr", CharSet = CharSet.Auto)]
        public static extern int GetWindowLongPtr(HandleRef window, int index);
        [DllImport("user32", EntryPoint = "SetWindowLong", CharSet = CharSet.Auto)]
        public static extern int SetWindowLong(HandleRef window, int index, int value);
        [DllImport("user32", EntryPoint = "SetWindowLongPtr", CharSet = CharSet.Auto)]
        public static extern int SetWindowLongPtr(HandleRef window, int index, IntPtr value);

        public MainWindow()
        {
            InitializeComponent();

            // The File menu and the busy spinner bind to the view model.
            DataContext = ViewModel.MainViewModel.Instance;
            mainFrame.Navigated += new NavigatedEventHandler(mainFrame_Navigated);
            // Navigated once only. It also raises Application.LoadCompleted, which starts the first
            // device connection.
            mainFrame.Navigate(new ControlPanel());
        }
        public void UpdateWindowTitle()
        {
            if (MIDIManager.SharedMIDIManager.IsConnecting())
                Title = "UAC-8 MixEfx";
            else
                Title = "UAC-8 MixEfx (Disconnected)";
        }
        public void UpdateDeviceMenu()
        {
            // Clearing first lets this run on every submenu open without duplicating entries.
            DeviceMenu.Items.Clear();
            List<DevicePortInfo> list = MIDIManager.SharedMIDIManager.UpdateDevicePortList();
            // With no ports, a single disabled placeholder keeps the menu from being empty and
            // gives nothing to click.
            if (list.Count == 0)
            {
                MenuItem item = new MenuItem();
                item.Header = Resource.LocalizeString.NoDevice;
                item.IsEnabled = false;
                DeviceMenu.Items.Add(item);
            }
            else
            {
                for (int i = 0; i < list.Count; i++)
                {
                    MenuItem item = new MenuItem();
                    item.Header = list[i].Name;
                    item.Click += new RoutedEventHandler(DeviceMenu_click);
                    // The currently connected port shows as checked, and DeviceMenu_click ignores
                    // checked items.
                    item.IsChecked = MIDIManager.SharedMIDIManager.IsConnecting(list[i]);
                    // The list index is stored for DeviceMenu_click to pass to ConnectAtIndex, so
                    // it refers to the port order as of this rebuild.
                    item.Tag = i;
                    DeviceMenu.Items.Add(item);
                }
            }
        }
        public void UpdateMaxWindowSize(Page page)
        {
            double captionHeight = SystemParameters.WindowCaptionHeight + SystemParameters.ResizeFrameHorizontalBorderHeight;
            double borderSize = SystemParameters.ResizeFrameVerticalBorderWidth;
            // The height is the first grid row plus the page plus the caption and frame borders;
            // for example, a 20 row, 400 page, 27 caption and two 4 borders give 455.
            MinHeight = MainGrid.RowDefinitions[0].Height.Value + page.Height + captionHeight + SystemParameters.ResizeFrameVerticalBorderWidth + borderSize;
            // Setting min, max and current height to one value fixes the vertical size, while
            // width can still change up to the page's MaxWidth plus both side borders.
            MaxHeight = MinHeight;
            Height = MinHeight;
            MaxWidth = page.MaxWidth + SystemParameters.ResizeFrameVerticalBorderWidth * 2;
        }

        #region -- Frame Event --
        private void mainFrame_Navigated(object sender, NavigationEventArgs e)
        {
            // Only pages implementing IControlPanel receive the window's resize events.
            IControlPanel controlPanel = e.Content as IControlPanel;
            if (controlPanel != null)
            {
                // A page navigated to again keeps a single handler.
                this.SizeChanged -= new SizeChangedEventHandler(controlPanel.WindowSizeChanged);
                this.SizeChanged += new SizeChangedEventHandler(controlPanel.WindowSizeChanged);
            }

            Page page = e.Content as Page;
            if (page != null)
            {
                UpdateMaxWindowSize(page);
                // Each navigated page opens at its widest allowed size.
                this.Width = this.MaxWidth;
            }
        }
        #endregion


        #region -- Event --
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            helper = new WindowInteropHelper(this);
            // The hook is added here because the window handle exists only once the window has
            // loaded.
            HwndSource.FromHwnd(helper.Handle).AddHook(new HwndSourceHook(WndProc));

            int style = GetWindowStyle();
            // Clearing this bit removes the maximize button; together with the fixed height, this
            // keeps the layout at the page's size.
            style &= ~WS_MAXIMIZEBOX;
            SetWindowStyle(style);
        }
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Any WM_DEVICECHANGE triggers the delegate whatever its wParam, and handled stays
            // false, so default processing still runs.
            if (msg == WM_DEVICECHANGE && detectedDelegate != null)
                detectedDelegate();
            return IntPtr.Zero;
        }
        #endregion


        #region -- MenuEvent --
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Shutting down the application also closes any open About or Preferences windows.
            Application.Current.Shutdown();
        }
        /// <summary>
        /// Returns true after bringing forward an open window whose Tag string equals key, and
        /// returns false when none matches.
        /// </summary>
        private bool WindowOpened(string key)
        {
            foreach (Window window in Application.Current.Windows)
            {
                string s = window.Tag as string;
                if (s != null && s == key)
                {
                    window.Activate();
                    return true;
                }
            }

            return false;
        }
        private void AboutMenu_Click(object sender, RoutedEventArgs e)
        {
            if (WindowOpened("About"))
                return;

            AboutWindow window = new AboutWindow();
            window.Show();
        }

        private void SettingMenu_Click(object sender, RoutedEventArgs e)
        {
            if (WindowOpened("Preferences"))
                return;

            SettingWindow window = new SettingWindow();
            window.Show();
        }

        private void ExitMenu_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void PrepareConnect()
        {
            foreach (MenuItem item in DeviceMenu.Items)
            {
                item.IsChecked = false;
                // Every entry stays unchecked and disabled until the next UpdateDeviceMenu
                // rebuilds the list.
                item.IsEnabled = false;
            }
            ViewModel.MainViewModel.Instance.ConnectionStateChanged();
        }
        private void DeviceMenu_click(object sender, RoutedEventArgs e)
        {
            MenuItem senderMenu = sender as MenuItem;
            if (senderMenu != null)
            {
                // A checked entry is the connected port, so clicking it does nothing.
                if(!senderMenu.IsChecked)
                {
                    int index = (int)senderMenu.Tag;
                    // The connect request is made before PrepareConnect locks the menu and tells
                    // the view model the connection state changed.
                    MIDIManager.SharedMIDIManager.ConnectAtIndex(index);
                    PrepareConnect();
                }
            }
        }
        #endregion


        #region -- Propertiy --
        public DeviceChangeDetected DetectedDelegate
        {
            get { return MainWindow.detectedDelegate; }
            set { MainWindow.detectedDelegate = value; }
        }
        /// <summary>
        /// Write-only; it turns the whole Device menu on or off.
        /// </summary>
        public bool EnableDeviceMenu
        {
            set { DeviceMenu.IsEnabled = value; }
        }
        #endregion

        private int GetWindowStyle()
        {
            HandleRef v = new HandleRef(this, helper.Handle);
            if (IntPtr.Size == 4)
                return GetWindowLong(v, GWL_STYLE);
            return GetWindowLongPtr(v, GWL_STYLE);
        }
        private void SetWindowStyle(int style)
        {
            HandleRef v = new HandleRef(this, helper.Handle);
            if (IntPtr.Size == 4)
                SetWindowLong(v, GWL_STYLE, style);
            else
                SetWindowLongPtr(v, GWL_STYLE, new IntPtr(style));
        }

        private void DeviceMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Rebuilding on each open picks up devices plugged in or removed since the last look.
            UpdateDeviceMenu();
        }
    }
}
