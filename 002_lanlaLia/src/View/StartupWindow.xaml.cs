/*
 * Shows the startup window and blocks the caller in a nested dispatcher frame until the user
 * chooses a mode. The choices are OAM sign-in, offline continue, or unlocking with the app
 * password when one is enabled. ShowAndWaitForChoice reports whether a launch began, and
 * IsLocalMode reports which mode was chosen. After a choice, the window shows a mask and a loading
 * dialog and ends the frame, then stays open and refuses closing and key input until
 * CloseAfterLaunch is called. Closing it before any choice kills the last Protector and
 * HybridGateway processes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using lanlaLia.Tool;
using lanlaLia.UIClass;

namespace lanlaLia.View
{
    /// <summary>
    /// StartupWindow.xaml 的互動邏輯
    /// </summary>
    public partial class StartupWindow : Window
    {
        /// <summary>choice frame：等待使用者按下進入按鈕後、處理完通知 frame 才繼續往下執行。</summary>
        private readonly DispatcherFrame _choiceFrame = new DispatcherFrame();

        /// <summary>使用者已經按下進入並開始啟動登入，此時停用按鈕與 Closing 取消控制。</summary>
        private bool _isLaunching;

        /// <summary>啟動序列已經正常完成；讓最後的 Close() 不被 Closing 攔下。</summary>
        private bool _isLaunchCompleted;

        /// <summary>建構啟動視窗並依目前密碼設定決定要顯示歡迎流程或解鎖流程。</summary>
        public StartupWindow()
        {
            InitializeComponent();
            // With no app password the welcome panel stays. Otherwise only the unlock panel is
            // shown.
            if (!AppPasswordManager.Instance.IsEnabled) return;

            PnlWelcome.Visibility = Visibility.Collapsed;
            PnlUnlock.Visibility = Visibility.Visible;
        }

        /// <summary>true 代表離線模式（show local projector control-panel）；false 代表 OAM 雲端登入模式。</summary>
        public bool IsLocalMode { get; private set; }

        /// <summary>顯示啟動視窗並以自己的 message loop 等待，直到使用者選好模式。</summary>
        public bool ShowAndWaitForChoice()
        {
            Show();
            // PushFrame blocks here until _choiceFrame.Continue becomes false, which is set either
            // by ContinueLaunch or when the window closes.
            Dispatcher.PushFrame(_choiceFrame);
            // Returns true only if ContinueLaunch ran. Closing the window without a choice returns
            // false.
            return _isLaunching;
        }

        public static void CloseAfterLaunch()
        {
            // Being static, this works without a reference. It finds the first open StartupWindow
            // and does nothing if there is none.
            var startupWindow = Application.Current.Windows.OfType<StartupWindow>().FirstOrDefault();
            if (startupWindow == null) return;
            // This must be set before Close, or On_Window_Closing would cancel the close while a
            // launch is in progress.
            startupWindow._isLaunchCompleted = true;
            startupWindow.Close();
        }

        private void On_Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 把啟動視窗浮到最上層，讓使用者看得到
            Topmost = true;
            Activate();
            Topmost = false;
        }

        /// <summary>啟動登入。登入成功後以 OAM 雲端模式繼續啟動。</summary>
        private void On_SignIn_Click(object sender, RoutedEventArgs e)
        {
            var loginDlg = new LoginOamDialog { Owner = this };
            bool? loginResult = DialogMask.ShowDialogWithMask(loginDlg);

            // A null result (dialog closed) and false are both treated as not signed in.
            if (loginResult != true)
            {
                WriteLog(nameof(On_SignIn_Click), "OAM login dialog closed, stay in the startup window.");
                return;
            }

            WriteLog(nameof(On_SignIn_Click), "OAM login completed.");
            ContinueLaunch(false);
        }

        /// <summary>離線 On-premise 模式：不登入 OAM，本機控制所有投影機。</summary>
        private void On_Continue_Click(object sender, RoutedEventArgs e) => ContinueLaunch(true);

        /// <summary>App Password：驗證成功後以離線模式進入；失敗則標示密碼錯誤並彈錯誤訊息。</summary>
        private void On_Unlock_Click(object sender, RoutedEventArgs e)
        {
            if (!AppPasswordManager.Instance.Verify(PbxPassword.Password))
            {
                // A wrong password marks the box in error and keeps the user on the unlock panel.
                PbxPassword.IsPasswordError = true;
                MessageDialog.Show(Convert.ToString(Application.Current.FindResource("str_IncorrectPassword")), "", false);
                return;
            }

            ContinueLaunch(true);
        }

        /// <summary>「Forgot password?」：彈出密碼提示。</summary>
        private void On_ForgotPassword_Click(object sender, RoutedEventArgs e) =>
            PasswordHintDialog.Show(AppPasswordManager.Instance.GetHint(), this);

        private void On_Window_Closing(object sender, CancelEventArgs e)
        {
            if (_isLaunching)
            {
                // Once launching has started, closing is refused until CloseAfterLaunch marks the
                // launch complete.
                e.Cancel = !_isLaunchCompleted;
                return;
            }

            // 使用者中途按 X 關掉啟動視窗：把 Protector 與 HybridGateway 的程序一起清掉。
            try
            {
                var protectorManager = new ProtectorManager();
                ClearProcess(protectorManager.GetLastProcess());

                var gatewayManager = new HybridGatewayManager();
                ClearProcess(gatewayManager.GetLastProcess());
            }
            catch (Exception ex)
            {
                WriteLog("WindowClosing", ex.Message ?? "");
            }
        }

        /// <summary>
        /// Ending the frame on close lets ShowAndWaitForChoice return even when no choice was made.
        /// </summary>
        private void On_Window_Closed(object sender, EventArgs e) => _choiceFrame.Continue = false;

        /// <summary>
        /// All key presses are swallowed while the launch is in progress.
        /// </summary>
        private void On_Window_PreviewKeyDown(object sender, KeyEventArgs e) => e.Handled = _isLaunching;

        private void ContinueLaunch(bool isLocalMode)
        {
            // This guards against a second click starting the launch twice.
            if (_isLaunching) return;

            _isLaunching = true;
            IsLocalMode = isLocalMode;

            WriteLog(nameof(ContinueLaunch), $"Show the loading dialog over the startup window. IsLocalMode:{isLocalMode}");
            DialogMask.Show(this);
            ScreenHelper.ShowLoadingDialog(this);

            // Background priority runs after pending rendering work, so the mask and loading
            // dialog can appear before the caller resumes.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => _choiceFrame.Continue = false));
        }

        /// <summary>user 按 X 關啟動視窗時呼叫：殺掉指定的程序</summary>
        private static void ClearProcess(Process proc)
        {
            // A null process is skipped, and a failed Kill is logged rather than thrown.
            if (proc is null) return;
            try
            {
                proc.Kill();
            }
            catch (Exception ex)
            {
                WriteLog("ClearProcess", proc.ProcessName + ":" + ex.Message);
            }
        }

        private static void WriteLog(string method, string log) =>
            SingletonCmd.Instance.BroadcastMsg("<MONITOR> <StartupWindow> [" + method + "]:" + log);
    }
}
