/*
 * Runs the WPF application: it keeps a single instance alive through a named mutex, checks the
 * command-line arguments, loads the parameter file and connects the shared MIDI manager's receive
 * delegates and connection events to the main view model and main window. The device connection
 * only starts once the main window has loaded, and a successful connection can trigger a firmware
 * update check. Application and firmware update checks share one checker, and its single callback
 * tells them apart by URL. A firmware check requested while the app-update dialog is open is
 * deferred by a flag and started when that dialog closes.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Navigation;
using System.Runtime.InteropServices;

using System.Threading;

using CyvaVik;
using Camel.DataManagement;
using Camel.Alert;
using Camel.Resource;
using Camel.Setting;
using Camel.ViewModel;

using Microsoft.Win32;
using System.Diagnostics;

namespace Camel
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        // Mutex.
        private static Mutex mutex = null;

        // 起動の引数。
        private bool launchByAuto;

        /// <summary>
        /// Assigned from the singleton in OnStartup; the receive and connection handlers below
        /// dereference it without a null check.
        /// </summary>
        private MainViewModel mainViewModel;

        // メインスレッドのDispatcher.
        private Dispatcher dispatcher;

        // ファーム更新チェックの予約.
        private bool reserveFirmwareUpdateCheck;

        // 最新バージョンお知らせウィンドウの表示.
        private bool isVisibleAppUpdateWindow;
        /// <summary>
        /// These visibility flags block a second dialog of the same kind; each is set before
        /// ShowDialog and cleared in WindowClosed.
        /// </summary>
        private bool isVisibleFirmwareUpdateWindow;

        // 最新バージョンのお知らせウィンドウのインスタンス.
        private UpdateNotificationWindow appUpdateNotificationWindow;
        /// <summary>
        /// Both window references are kept so WindowClosed can tell which dialog closed by
        /// comparing the sender reference.
        /// </summary>
        private UpdateNotificationWindow firmwareUpdateNotificationWindow;

        /// <summary>
        /// Disconnect runs before the mutex check, so it also runs for a duplicate instance that
        /// shut down early.
        /// </summary>
        protected override void OnExit( ExitEventArgs e )
        {
            // 切断する.
            MIDIManager.SharedMIDIManager.Disconnect();
            // Removal with a freshly built delegate works because delegate equality compares
            // target and method; this static event would otherwise keep the App referenced.
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler( SystemEvents_PowerModeChanged );

            // Mutexが使われていなかったら.
            if ( mutex == null ) {
                // Returning here also skips base.OnExit.
                return;
            }

            // Mutexを解放する.
            mutex.ReleaseMutex();
            // ReleaseMutex is valid only on the thread that acquired the mutex; both WaitOne in
            // OnStartup and this call run on the UI thread.
            mutex.Close();
            // Clearing the field keeps a later pass through this method from releasing the mutex
            // twice.
            mutex = null;
            
            base.OnExit( e );
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Mutex.
            mutex = new Mutex(false, "UAC-8MixEfx-Mutex");

            // Mutexが取得できなかったら.
            if ( mutex.WaitOne(0, false) == false ) {
                ShowPrevProcess();

                // The handle is only closed here, not released, because this instance never owned
                // the mutex.
                mutex.Close();
                mutex = null;
                Shutdown();
                return;
            }

            // 起動が自動だったら、ウインドウは最小化で表示.
            launchByAuto = false;
            // Example: no arguments means a normal launch; {"LaunchByAuto"} means a minimized
            // launch; {"foo"} shuts down; {"foo","LaunchByAuto"} is accepted, because one match
            // clears the flag for the whole list.
            if ( e.Args.Length > 0 ) {
                bool illegalArgFlag = true;
                foreach ( string arg in e.Args ) {
                    if ( arg == "LaunchByAuto" ) {
                        launchByAuto = true;
                        illegalArgFlag = false;
                    }
                }

                // 怪しい引数だったら終了.
                if ( illegalArgFlag == true ) {
                    // Shutdown does not end OnStartup, so the return is what stops the rest of the
                    // setup.
                    Shutdown();
                    return;
                }
            }

            // PowerModeの変更に反応する.
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler( SystemEvents_PowerModeChanged );

            // パラメータファイルの読み込みに失敗したら.
            if ( MemoryFile.Load() != FileStatus.Complete ) {
                // A broken parameter file is only reported; startup continues.
                Alert.Alert.ShowParamFileBroken();
            }

            // 全ての状態を管理するモデルを取得する.
            mainViewModel = MainViewModel.Instance;

            // アプリケーション設定ファイルを取得する.
            AppSetting appSetting = AppSetting.Instance();

            // 先の予約をしていない.
            reserveFirmwareUpdateCheck = false;

            // Windowのフラグを初期化.
            isVisibleAppUpdateWindow = false;
            isVisibleFirmwareUpdateWindow = false;

            // メインスレッドのDispatcherを取得する.
            dispatcher = Dispatcher.FromThread( System.Threading.Thread.CurrentThread );
            // OnStartup runs on the UI thread, so this is the main thread's dispatcher, handed to
            // the MIDI manager and later to the update checker.
            CyvaVik.MIDIManager.SharedMIDIManager.MainThreadDispatcher = dispatcher;

            // 受信した手動接続結果を処理するデリゲート.
            MIDIManager.SharedMIDIManager.RcvGlobalSettingDelegate = ReceiveGlobalSetting;

            // All receive delegates are set before any connection attempt, which only begins in
            // Window_LoadCompleted.
            MIDIManager.SharedMIDIManager.RcvParamChangeDelegate = ReceiveParamChange;

            MIDIManager.SharedMIDIManager.RcvEditBufferDelegate = ReceiveEditBuffer;

            MIDIManager.SharedMIDIManager.ConnectComplete += this.MIDIConnectComplete;

            MIDIManager.SharedMIDIManager.ConnectionChanged += this.MIDIConnectionChanged;

            MIDIManager.SharedMIDIManager.EnableDeviceMenu = this.EnableDeviceMenu;
  
            // アプリケーションアップデートのネットワーク関連.
            bool isAppUpdateCheck = appSetting.IsApplicationUpdateNotificationEnabled;

            // The callback is set before any StartUpdateCheck call; both the app check here and
            // the firmware checks report back through UpdateChecked.
            UpdateChecker.SharedUpdateChecker.UpdateCheckedDelegate = UpdateChecked;
            UpdateChecker.SharedUpdateChecker.MainThreadDispatcher = dispatcher;

            if ( isAppUpdateCheck ) {
                string url = LocalizeString.AppNewVersionTxtURL;
                // Assembly versions have four parts, so this yields a dotted form such as 1.2.0.0.
                string curAppVersionString = App.ResourceAssembly.GetName().Version.ToString();

                UpdateChecker.SharedUpdateChecker.StartUpdateCheck( url, curAppVersionString );
            }
        }

        private void MIDIConnectComplete(object sender, ConnectCompleteEventArgs e) {
            // On success, the firmware check (if enabled in settings) is requested before the view
            // model is refreshed; on failure, the window title and device menu are refreshed as
            // well.
            if (e.Status == ConnectEventStatus.Success) { // 禅は通常モードだったら、まず最新ファームを問い合わせる.
                // ファーム更新お知らせの確認を行う設定だったら.
                if ( AppSetting.Instance().IsFirmwareUpdateNotificationEnabled ) {
                    CheckFirmwareUpdate();
                }

                mainViewModel.ConnectionStateChanged();
            }
            else { // ユーザに状態を知らせる.
                UpdatedUIAfterConnectionChanged();
            }
        }

        private void MIDIConnectionChanged( object sender, ConnectionChangedEventArgs e ) {
            UpdatedUIAfterConnectionChanged();
        }

        // ユーザに状態を知らせる.
        private void UpdatedUIAfterConnectionChanged() {
            mainViewModel.ConnectionStateChanged();
            // The as-cast and null check skip the window updates when no MainWindow of this type
            // exists yet.
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.UpdateWindowTitle();
                mainWindow.UpdateDeviceMenu();
            }
        }

        /// <summary>
        /// Connection to the device starts only at the end of this method, once the window exists,
        /// so connection callbacks can find a MainWindow to update.
        /// </summary>
        public void Window_LoadCompleted(object sender, NavigationEventArgs e) {
            MainWindow window = this.MainWindow as MainWindow;
            if ( window != null ) {
                // 起動が自動だったら、ウインドウは最小化で表示.
                if ( launchByAuto ) {
                    window.WindowState = System.Windows.WindowState.Minimized;
                }

                // Device-change notifications raised by the window are forwarded to the MIDI
                // manager through DeviceChangeDetected.
                window.DetectedDelegate = DeviceChangeDetected;

                // ウインドウが表示完了したので、Device Menuを操作可能にする.
                window.EnableDeviceMenu = false;
            }
            // Windowが表示されてからZoom機器の存在をチェックする.
            MIDIManager.SharedMIDIManager.ConnectDeviceOnLaunching();
        }

        // Device change detected.
        private void DeviceChangeDetected() {
            MIDIManager.SharedMIDIManager.DeviceChangeDetected();
        }

        // ***** ここからネットワーク系 *****

        private void ShowAppUpdateNotificationWindow() {
            // すでに表示されていたら、何もしない.
            foreach ( Window win in App.Current.Windows ) {
                // Compares references against the open windows; while the field is still null it
                // matches no window.
                if ( win == appUpdateNotificationWindow ) {
                    return;
                }
            }

            // 表示する.
            if ( isVisibleAppUpdateWindow == false ) {
                // The flag is set before ShowDialog, which blocks until the dialog closes, so any
                // call made during the modal loop sees it as visible.
                isVisibleAppUpdateWindow = true;
                appUpdateNotificationWindow = new UpdateNotificationWindow( UpdateWindowType.Application );
                appUpdateNotificationWindow.Closed += WindowClosed;
                appUpdateNotificationWindow.ShowDialog();
            }
        }

        private void ShowFirmwareUpdateNotificationWindow(string deviceName, string url) {
            // すでに表示されていたら、何もしない.
            foreach ( Window win in App.Current.Windows ) {
                if ( win == firmwareUpdateNotificationWindow ) {
                    return;
                }
            }

            // 表示する.
            if ( isVisibleFirmwareUpdateWindow == false ) {
                isVisibleFirmwareUpdateWindow = true;
                firmwareUpdateNotificationWindow = new UpdateNotificationWindow( UpdateWindowType.Firmware );
                firmwareUpdateNotificationWindow.Closed += WindowClosed;
                firmwareUpdateNotificationWindow.ShowDialog();
            }
        }

        /// <summary>
        /// One handler serves both dialogs; the sender decides which flag is cleared.
        /// </summary>
        private void WindowClosed( object sender, EventArgs e ) {
            // アプリケーション更新通知ウインドウが閉じてもよばれる.
            if ( sender == appUpdateNotificationWindow ) {
                isVisibleAppUpdateWindow = false;

                // Runs the firmware check deferred by CheckFirmwareUpdate, only once. Example: the
                // app-update dialog is open, a device connects, the reservation is set, the user
                // closes the dialog, and the check starts here with the current device version.
                if ( reserveFirmwareUpdateCheck ) {
                    reserveFirmwareUpdateCheck = false;
                    string url = LocalizeString.FirmNewVersionTxtURL_UAC_8;
                    string curFirmVersionString = MIDIManager.DeviceVersionString;

                    UpdateChecker.SharedUpdateChecker.StartUpdateCheck( url, curFirmVersionString );
                }
            }
            else if ( sender == firmwareUpdateNotificationWindow ) {
                isVisibleFirmwareUpdateWindow = false;
            }
                     
        }

        // 近い将来、機器の種類だけViewModelを生成する.
        // GlobalSetting, ParamChange, EditBufferの受信も別々に通知する.
        public void ReceiveGlobalSetting( GlobalSetting_t globalSetting ) {
            mainViewModel.ReceiveGlobalSetting( globalSetting );
        }

        public void ReceiveParamChange( EditBufferUnit_t editBufferUnit ) {
            mainViewModel.ReceiveParamChange( editBufferUnit );
        }

        public void ReceiveEditBuffer( EditBuffer_t editBuffer ) {
            mainViewModel.ReceiveEditBuffer( editBuffer );
        }

        // ***** ここからネットワーク系 *****
        // 現在の機器と、最新ファームのバージョン比較結果を通知される.
        private void UpdateChecked( UpdateCheckerData checkData, bool newVersionExist ) {
            // Results are routed by comparing the checked URL against the two known URLs; a URL
            // matching neither, or no newer version, does nothing.
            if ( newVersionExist ) {
                if ( checkData.url.Equals( Camel.Resource.LocalizeString.AppNewVersionTxtURL ) == true ) {
                    // 「最新のアプリあります」通知画面を表示する.
                    ShowAppUpdateNotificationWindow();
                }
                else if ( checkData.url.Equals( LocalizeString.FirmNewVersionTxtURL_UAC_8 ) == true ) {
                    string deviceName;

                    // URL.
                    string detailURL = "URLLLLLL";

                    // 機器の名前.
                    deviceName = "UAC-8";

                    // 引き出せたらウインドウ出してやる.
                    if ( detailURL != null && deviceName != null ) {
                        // 「最新のファームあります」通知画面を表示する.
                        ShowFirmwareUpdateNotificationWindow( deviceName, detailURL );
                    }
                }
            }
        }

        // ***** ここからネットワーク系 *****
        // ファーム情報のチェック要求 & その通知を受け取る.
        private void CheckFirmwareUpdate() {
            // 最新バージョンお知らせウインドウ表示中だったら、先の予約をする.
            // 表示中でなかったら、普通にファームのアップデートチェックを行う.
            if ( isVisibleAppUpdateWindow == false ) {
                // The check starts at once only when the app-update dialog is not visible, so the
                // two notification dialogs never open together.
                string url = LocalizeString.FirmNewVersionTxtURL_UAC_8;
                string curFirmVersionString = MIDIManager.DeviceVersionString;

                UpdateChecker.SharedUpdateChecker.StartUpdateCheck( url, curFirmVersionString );
            }
            else {
                // The reservation is consumed in WindowClosed when the app-update dialog closes.
                reserveFirmwareUpdateCheck = true;
            }
        }

        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Win32 show command that restores a minimized window and activates it.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;

        /// <summary>
        /// Returns true on the first other process with the same name; OnStartup ignores the return
        /// value. MainWindowHandle is IntPtr.Zero when that process has no main window.
        /// </summary>
        private bool ShowPrevProcess()
        {
            Process myProcess = Process.GetCurrentProcess();

            // Matching is by process name only, so any process with the same executable name
            // counts as the earlier instance.
            Process[] processes = Process.GetProcessesByName(myProcess.ProcessName);

            // 既存プロセスを探す
            foreach (Process process in processes)
            {
                // 自分以外のプロセスかどうか確認
                if (process.Id != myProcess.Id)
                {
                    // プロセスを発見したら最前面に表示する
                    ShowWindowAsync(process.MainWindowHandle, SW_SHOWNORMAL);
                    SetForegroundWindow(process.MainWindowHandle);
                    return true;
                }
            }

            return false;
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // After resume, the MIDI manager is asked to reconnect.
            if (e.Mode == PowerModes.Resume)
            {
                MIDIManager.SharedMIDIManager.ConnectDeviceOnResume();
            }
            else if (e.Mode == PowerModes.Suspend)
            {
                // スリープに入る前に接続を切っておく
                MIDIManager.SharedMIDIManager.Disconnect();

                // 自身のデバイスが接続中かどうか確認用
                MIDIManager.SharedMIDIManager.ModifyConnectDeviceNum();
                // After disconnecting, the device count is recomputed and communication is marked
                // off before the view model refreshes, so the view reflects the disconnected
                // state.
                MIDIManager.SharedMIDIManager.CanCommunication = false;

                mainViewModel.ConnectionStateChanged();
            }
        }

        // パラメータ変更されたらメニューを無効にする.
        public void EnableDeviceMenu( object sender, bool isEnable ) {
            // メインウインドウの取得.
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

            // The null check ignores menu requests that arrive when no MainWindow of this type
            // exists.
            if (mainWindow != null) {
                // パラメータが変更されたら、メニューを無効にする.
                mainWindow.EnableDeviceMenu = isEnable;
            }
        }
    }
}
