/*
 * Window geometry helpers and a loading popup. The geometry helpers convert between device pixels
 * and 96-dpi WPF units using the desktop DPI. The popup runs on its own STA thread.
 * ShowLoadingDialog starts that thread, which creates a LoadingWindow and shows it modally,
 * centred on the owner's rectangle. CloseLoadingDialog waits briefly for the popup to exist and
 * load, then raises a close flag and closes it. The static fields are shared between the calling
 * thread and the popup thread, and that flag lets a close arriving before Loaded take effect
 * inside the Loaded handler.
 */
using lanlaLia.View.Component;
using System;
using System.Windows;

namespace lanlaLia.UIClass
{
    public class ScreenHelper
    {
        static System.Threading.Thread _loadingDlgThread = null;
        static LoadingWindow _loadingDlg = null;
        static bool _isNeedClose = false;
        static object _lockDlgObj = new object();
        static bool _isLoadingDlgLoaded = false;


        public static Rect GetActiveScreenWorkingArea(Window target)
        {

            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(target);
            // Picks the monitor that holds the window's handle, so the result follows the window
            // across screens.
            System.Windows.Forms.Screen currentScreen = System.Windows.Forms.Screen.FromHandle(helper.Handle);

            double width = double.PositiveInfinity;
            double height = double.PositiveInfinity;

            double top = 0;
            double left = 0;

            // A Graphics created for a null window handle reports the desktop DPI. That single
            // value is applied whichever monitor was chosen.
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                float dpiScalingFactorX = g.DpiX;
                float dpiScalingFactorY = g.DpiY;

                // For example, a 1920-pixel working area at 144 dpi gives 1920 * 96 / 144 = 1280
                // units.
                width = (currentScreen.WorkingArea.Width) * (96.0 / dpiScalingFactorX);
                height = (currentScreen.WorkingArea.Height) * (96.0 / dpiScalingFactorY);

                top = currentScreen.WorkingArea.Top * (96.0 / dpiScalingFactorY);
                left = currentScreen.WorkingArea.Left * (96.0 / dpiScalingFactorX);
            }

            return new Rect(left, top, width, height);
        }

        public static Rect GetWindowPosition(Window target)
        {
            double width = double.PositiveInfinity;
            double height = double.PositiveInfinity;
            double top = 0;
            double left = 0;
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                float dpiScalingFactorX = g.DpiX;
                float dpiScalingFactorY = g.DpiY;

                // Applies the same 96/DPI factor to the window's current values. For example, at
                // 120 dpi a Width of 800 gives 640.
                width = target.Width * (96.0 / dpiScalingFactorX);
                height = target.Height * (96.0 / dpiScalingFactorY);

                top = target.Top * (96.0 / dpiScalingFactorY);
                left = target.Left * (96.0 / dpiScalingFactorX);
            }

            return new Rect(left, top, width, height);
        }

        public static void SetWindowMaxSize(Window target)
        {
            // Fills the screen's working area by setting bounds directly, not by changing
            // WindowState.
            Rect o_acBounds = GetActiveScreenWorkingArea(target);
            target.Left = o_acBounds.Left;
            target.Top = o_acBounds.Top;
            target.Height = o_acBounds.Height;
            target.Width = o_acBounds.Width;
        }

        public static void SetWindowRect(Window target, Rect rect)
        {
            target.Left = rect.Left;
            target.Top = rect.Top;
            target.Height = rect.Height;
            target.Width = rect.Width;
        }

        /// <summary>
        /// Moves the window relative to its current position; the size is left alone.
        /// </summary>
        public static void SetWindowPositionOffset(Window target, double leftOffset, double topOffset)
        {
            target.Left = target.Left + leftOffset;
            target.Top = target.Top + topOffset;
        }


        public static void ShowLoadingDialog(Window owner)
        {
            lock (_lockDlgObj)
            {
                //避免重複開啟
                if (_loadingDlgThread != null)
                    return;

                // A second call returns early while a thread exists. Only CloseLoadingDialog
                // clears it.
                _loadingDlgThread = new System.Threading.Thread(ProcessLoadingDailog);
                // WPF windows need an STA thread. Marking it as background keeps it from holding
                // the process open.
                _loadingDlgThread.SetApartmentState(System.Threading.ApartmentState.STA);
                _loadingDlgThread.IsBackground = true;
                _isNeedClose = false;
                _isLoadingDlgLoaded = false;
                // The owner's bounds are read here on the caller's thread and passed by value, so
                // the popup thread never touches the owner window.
                _loadingDlgThread.Start(new Rect(owner.Left, owner.Top, owner.Width, owner.Height));
            }


          
        }



        public static void CloseLoadingDialog()
        {
            // Nothing to close if no popup was started.
            if (_loadingDlgThread == null)
                return;

            //因為視窗可能非同步，只有已經開啟的視窗才需關閉
            System.Threading.SpinWait.SpinUntil(() => _loadingDlg != null && _isLoadingDlgLoaded, 500);

            // The wait before this has a 500 ms cap. If the popup loads later, the Loaded handler
            // sees this flag and closes itself.
            _isNeedClose = true;
            _loadingDlg?.CloseDialog();
            _loadingDlg = null;
            // Clearing the thread reference lets the next ShowLoadingDialog start a new popup.
            _loadingDlgThread = null;
        }

       

        static void ProcessLoadingDailog(object param)
        {
            // Exceptions on the popup thread are caught here, so the thread simply ends instead of
            // taking down the process.
            try
            {
                var rect = (Rect)param;

                _loadingDlg = new LoadingWindow(30000);
                _loadingDlg.WindowStartupLocation = WindowStartupLocation.Manual;
                _loadingDlg.Topmost = true;
                // Runs on the popup thread once the window has loaded. That is the earliest point
                // where its own Height and Width can be used for centring.
                _loadingDlg.Loaded += (s, e) =>
                {
                    _isLoadingDlgLoaded = true;
                    if (_isNeedClose)
                    {
                        ((LoadingWindow)s).CloseDialog();
                        return;
                    }
                    // Centres the popup on the owner. For example, an owner at left 100 with width
                    // 800 and a popup width of 200 give left = 100 + 400 - 100 = 400.
                    _loadingDlg.Top = (rect.Top + rect.Height / 2) - (_loadingDlg.Height / 2);
                    _loadingDlg.Left = (rect.Left + rect.Width / 2) - (_loadingDlg.Width / 2);
                };
                // Blocks this thread in its own message loop until the popup closes.
                _loadingDlg.ShowDialog();

                // Runs once ShowDialog has returned: clears the close request, which the Loaded
                // handler above applies when it came before the popup loaded.
                if(_isNeedClose)
                {
                    _loadingDlg?.CloseDialog();
                    _isNeedClose = false;
                }
            }
            catch (Exception)
            {
                
            }
          
        }
    }
}
