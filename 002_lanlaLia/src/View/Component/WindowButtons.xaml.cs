/*
 * Minimize, maximize/restore and close buttons for the window that hosts the control. On first
 * load the control finds that window, subscribes to its SizeChanged, and saves its state in Tag
 * along with its restore bounds and resize mode. The click handler uses Tag, not WindowState, to
 * decide whether maximize should enlarge or restore. Close first raises PreviewCloseClick so that
 * a handler can cancel it.
 */
using lanlaLia.UIClass;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// WindowButtons.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WindowButtons : UserControl
    {
        public delegate void PreviewCloseClickDelegate(Button sender, RoutedEventArgs e);

        public event PreviewCloseClickDelegate PreviewCloseClick;
        private Window _parentWnd = null;
        /// <summary>
        /// Stops On_Loaded from running twice, because Loaded can fire again when the control
        /// re-enters the visual tree. Without this guard, SizeChanged would be subscribed twice.
        /// </summary>
        private bool _isInitialized = false;

        public Rect OldBound { get; set; }
        public ResizeMode OldResizeMode { get; set; }

        public WindowButtons()
        {
            InitializeComponent();
            _isInitialized = false;
        }

        private void On_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            if (_isInitialized)
                return;

            _parentWnd = Window.GetWindow(this);
            if (_parentWnd == null)
            {
                return;
            }

            _parentWnd.SizeChanged += On_ParentWindow_SizeChanged;
            Tag = _parentWnd.WindowState;
            OldBound = _parentWnd.RestoreBounds;
            OldResizeMode = _parentWnd.ResizeMode;
            _isInitialized = true;
        }
        private void On_WinButton_Click(object sender, RoutedEventArgs e)
        {
            if (_parentWnd == null)
                return;

            Button button = (Button)sender;
            if (button == BTN_WinClose)
            {
                RaisePreviewCloseClickEvent(BTN_WinClose, e);
                // A PreviewCloseClick handler that sets Handled on these shared event args stops
                // the close. With no subscribers, the window closes.
                if (e.Handled)
                    return;
                _parentWnd.Close();
            }
            else if (button == BTN_WinMax)
            {
                // Tag is unboxed to WindowState, so it must hold one. It is first set in
                // On_Loaded, and if no window was found there, _parentWnd is null and this handler
                // has already returned.
                if ((WindowState)Tag != WindowState.Maximized)
                {
                    // 창 최대화
                    OldBound = _parentWnd.RestoreBounds;
                    ScreenHelper.SetWindowMaxSize(_parentWnd);
                    _parentWnd.ResizeMode = ResizeMode.NoResize;
                    Tag = WindowState.Maximized;
                }
                else
                {
                    // 창 원래대로
                    ScreenHelper.SetWindowRect(_parentWnd,
                        new Rect(OldBound.Left, OldBound.Top, OldBound.Width, OldBound.Height));
                    _parentWnd.ResizeMode = OldResizeMode;
                    _parentWnd.WindowState = WindowState.Normal;
                    Tag = WindowState.Normal;
                }
            }
            else if (button == BTN_WinMin)
            {
                _parentWnd.WindowState = WindowState.Minimized;
            }
        }
        /// <summary>
        /// This handler runs on SizeChanged. It only sets Tag to
        /// Maximized, never back, so a window maximized by the system is restored to OldBound on
        /// the next click.
        /// </summary>
        private void On_ParentWindow_SizeChanged(object sender, EventArgs e)
        {
            Window wnd = sender as Window;
            if (wnd == null)
                return;

            if (wnd.WindowState == WindowState.Maximized)
            {
                OldBound = wnd.RestoreBounds;
                Tag = WindowState.Maximized;
            }
        }

        private void RaisePreviewCloseClickEvent(Button sender, RoutedEventArgs e)
        {
            if(_parentWnd != null && sender != null)
            {
                PreviewCloseClick?.Invoke(sender, e);
            }
        }
    }
}
