/*
 * Shows a topmost splash window on its own STA background thread, so it keeps running while the
 * calling thread is busy. ShowAnimationDialog starts that thread at most once.
 * CloseAnimationDialog asks the window to close through its dispatcher. The window cancels any
 * close that does not come through CloseDialog. A DispatcherTimer started on load closes it after
 * the timeout, 30000 ms by default.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using lanlaLia.Tool;

namespace lanlaLia.View
{
    /// <summary>
    /// LaunchAnimateWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LaunchAnimateWindow : Window
    {
        private static System.Threading.Thread _loadingDlgThread = null;
        private static LaunchAnimateWindow _loadingDlg = null;
        /// <summary>
        /// Set by CloseAnimationDialog so a close request that arrives before the window has loaded
        /// is still carried out by the Loaded handler.
        /// </summary>
        private static bool _isNeedClose = false;

        private static Object _lockDlgObj = new object();

        /// <summary>
        /// On_Window_Closing cancels the close while this is false, and only CloseDialog sets it to
        /// true.
        /// </summary>
        private bool _canClose;
        private System.Windows.Threading.DispatcherTimer _closeTimer = null;
        private static bool _isLoadingDlgLoaded = false;

        public static void ShowAnimationDialog()
        {
            lock (_lockDlgObj)
            {
                // If a splash thread already exists, further calls do nothing until
                // CloseAnimationDialog clears the field.
                if (_loadingDlgThread != null)
                {
                    return;
                }
                if (_loadingDlgThread == null)
                {
                    _loadingDlgThread = new System.Threading.Thread(ProcessLoadingDailog);
                    // A WPF window needs an STA thread. IsBackground means this thread does not
                    // keep the process alive.
                    _loadingDlgThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    _loadingDlgThread.IsBackground = true;

                    _isNeedClose = false;
                    _isLoadingDlgLoaded = false;
                    _loadingDlgThread.Start();
                }
            }
        }

        public static void CloseAnimationDialog()
        {
            if (_loadingDlgThread == null)
                return;

            // Waits up to 500 ms for the window to be created and loaded. If it is still not
            // ready, _isNeedClose lets the Loaded handler close it later.
            System.Threading.SpinWait.SpinUntil(() => _loadingDlg != null && _isLoadingDlgLoaded == true, 500);

            _isNeedClose = true;
            _loadingDlg?.CloseDialog();

            // Clearing these fields lets a later ShowAnimationDialog call start a fresh thread and
            // window.
            _loadingDlg = null;
            _loadingDlgThread = null;
        }

        //load 다이얼로그 프로세스 띄워지는 함수
        private static void ProcessLoadingDailog(object param)
        {
            try
            {
                _loadingDlg = new LaunchAnimateWindow(30000);
                _loadingDlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                _loadingDlg.Topmost = true;
                _loadingDlg.Loaded += (s, e) =>
                {
                    _isLoadingDlgLoaded = true;
                    // Closing is queued with BeginInvoke so it runs after the Loaded handler
                    // returns, not while the window is still loading.
                    if (_isNeedClose == true)
                    {
                        LaunchAnimateWindow dlg = (LaunchAnimateWindow)s;
                        dlg.Dispatcher.BeginInvoke(new Action(dlg.CloseDialog));
                    }
                };
                // ShowDialog runs this thread's message loop and blocks until the window closes.
                _loadingDlg.ShowDialog();

                if (_isNeedClose == true)
                {
                    _loadingDlg.CloseDialog();
                    _isNeedClose = false;
                }
            }
            catch (Exception)
            {

            }
        }

        public LaunchAnimateWindow(int timeout = 30000)
        {
            InitializeComponent();
            _canClose = false;

            _closeTimer = new System.Windows.Threading.DispatcherTimer();
            _closeTimer.Tick += On_CloseTimer_Tick;
            _closeTimer.Interval = TimeSpan.FromMilliseconds(timeout);
        }

        public void CloseDialog()
        {
            // Invoke runs the close on the window's own thread, so any thread can call this, and
            // the caller waits until it finishes.
            this.Dispatcher.Invoke(() =>
            {
                _canClose = true;
                _closeTimer.Stop();
                this.Close();
            });
        }

        private void On_Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starting the timer at load means the timeout is counted from when the window is
            // displayed.
            _closeTimer.Start();
        }

        private void On_Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_canClose == false)
            {
                e.Cancel = true;
            }
        }

        private void On_CloseTimer_Tick(object sender, EventArgs e)
        {
            // Once the interval elapses, for example 30 s with the default, the window closes even
            // if no close request ever came.
            this.CloseDialog();
        }
    }
}
