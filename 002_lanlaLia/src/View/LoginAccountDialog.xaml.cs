/*
 * A WPF login window whose handlers drive an account view model. Login checks in turn whether the
 * app is already running, whether the username exists, and whether login succeeds; on success it
 * shows a launch animation and sets DialogResult to true. The custom title-bar buttons emulate
 * maximize by saving the restore bounds and resize mode, and Tag holds the emulated window state.
 * Closing the window kills the process that ProtectorManager returns, and any failure is broadcast
 * as a log message.
 */
using lanlaLia.Tool;
using lanlaLia.UIClass;
using lanlaLia.ViewModel;
using Serilog;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace lanlaLia.View
{
    /// <summary>
    /// LoginAccountDialog.xaml 的互動邏輯
    /// </summary>
    public partial class LoginAccountDialog : Window
    {
        AccountLoginVM _vm;

        bool _isMouseDownOnMove = false;

        public LoginAccountDialog()
        {
            InitializeComponent();

            _vm = new AccountLoginVM();
            DataContext = _vm;

            // Tag tracks the emulated maximize state, because maximizing resizes the window
            // instead of setting WindowState; the click handler casts Tag back, so it must hold a
            // WindowState.
            Tag = WindowState.Normal;
            OldResizeMode = ResizeMode;
        }

        public Rect OldBound { get; set; }

        public ResizeMode OldResizeMode { get; set; }

        private void On_WinButton_Click(object sender, RoutedEventArgs e) {
            var target = (Button)sender;
            if (target == BTN_WinClose) {
                Close();
            } else if (target == BTN_WinMax) {
                if ((WindowState)Tag != WindowState.Maximized) {
                    // The bounds are saved before resizing so that the restore branch can put them
                    // back.
                    OldBound = RestoreBounds;
                    ScreenHelper.SetWindowMaxSize(this);
                    // While maximized the window cannot be resized; the restore branch puts back
                    // OldResizeMode.
                    ResizeMode = ResizeMode.NoResize;

                    Tag = WindowState.Maximized;
                } else {
                    ScreenHelper.SetWindowRect(this, new Rect(OldBound.Left, OldBound.Top, OldBound.Width, OldBound.Height));

                    ResizeMode = OldResizeMode;

                    WindowState = WindowState.Normal;
                    Tag = WindowState.Normal;
                }
            } else if (target == BTN_WinMin) {
                WindowState = WindowState.Minimized;
            }
        }

        private void On_MouseMove(object sender, MouseEventArgs e) {
            // The first move with the left button pressed over GD_Title only arms the flag, and
            // DragMove runs from the next move on; any other move clears the flag.
            if (e.Source is Grid target && e.LeftButton == MouseButtonState.Pressed && target == GD_Title) {
                if (_isMouseDownOnMove) {
                    DragMove();
                } else {
                    _isMouseDownOnMove = true;
                }
            } else {
                _isMouseDownOnMove = false;
            }
        }

        private void On_VisiblePasswordBox_KeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                // Pressing Enter raises the login button's Click event, so the same handler runs.
                BTN_Login.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        private void On_BTN_Login_Click(object sender, RoutedEventArgs e) {
            // Every return path below restores the cursor and re-enables the button.
            Cursor = Cursors.Wait;
            BTN_Login.IsEnabled = false;

            var isRunning = App.CheckAppRunning();
            if (isRunning) {
                Cursor = Cursors.Arrow;
                BTN_Login.IsEnabled = true;

                return;
            }

            var isUsernameExist = _vm.CheckUsernameExist();
            if (!isUsernameExist) {
                Cursor = Cursors.Arrow;
                BTN_Login.IsEnabled = true;

                return;
            }

            var loginResult = _vm.Login();
            if (loginResult) {
                LaunchAnimateWindow.ShowAnimationDialog();

                // The condition is always false, so this blocks the UI thread for the full 300 ms
                // before DialogResult is set.
                SpinWait.SpinUntil(
                    () => ((Func<bool>)(() => { return false; }))(),
                    TimeSpan.FromMilliseconds(300));

                // Setting DialogResult closes a window that was opened with ShowDialog.
                DialogResult = true;
            }

            Cursor = Cursors.Arrow;
            BTN_Login.IsEnabled = true;
        }

        private void On_BTN_FogotPwTip_Click(object sender, RoutedEventArgs e) {
            POP_ForgetPassword.IsOpen = !POP_ForgetPassword.IsOpen;
        }

        private void On_BD_ForgetPasswordTip_Loaded(object sender, RoutedEventArgs e) {
            var parentWidth = BTN_FogotPwTip.ActualWidth;
            var childWidth = BD_ForgetPasswordTip.ActualWidth;

            // Centers the popup under the button: a button 100 wide and a tip 160 wide give 50 −
            // 80 = −30.
            POP_ForgetPassword.HorizontalOffset = (parentWidth / 2.0) - (childWidth / 2.0);
        }

        private void On_Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            try {
                var pm = new ProtectorManager();
                var process = pm.GetLastProcess();
                // If there is no process, there is nothing to kill.
                if (process == null) return;
                process.Kill();
            } catch (Exception ex) {
                // The exception message is broadcast under the method tag.
                WriteLog("WindowClosing", ex.Message ?? "");
            }
        }
        private void WriteLog(string method, string log) {
            var content = $"<MONITOR> <LoginAccountDialog> [{method}]:{log}";
            SingletonCmd.Instance.BroadcastMsg(content);
        }
    }
}
