/*
 * Shows a window that ignores ordinary close requests until CloseDialog runs, either called by the
 * owner or fired by a timer after a timeout. The constructor prepares the timer and the Loaded
 * handler starts it. The Closing handler cancels every close while the _canClose flag is still
 * false. CloseDialog is the only code that sets that flag; it stops the timer and closes the
 * window on the window's dispatcher.
 */
using System.Windows;
using System.Windows.Threading;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// LoadingWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoadingWindow : Window
    {

        //####################################################################
        // Field
        //####################################################################
        private bool _canClose;

        //####################################################################
        // 타이머
        //####################################################################
        private DispatcherTimer _closeTimer;

        //####################################################################



        #region 생성자
        //********************************************************************
        /// <summary>
        /// 생성자
        /// </summary>
        //********************************************************************
        public LoadingWindow(int timeout = 30000)
        {
            InitializeComponent();

            // Stays false until CloseDialog runs. Until then the Closing handler rejects the
            // title-bar button, Alt+F4 and any direct Close call.
            _canClose = false;
            _closeTimer = new DispatcherTimer();
            _closeTimer.Tick += On_CloseTimer_Tick;
            // The timeout is in milliseconds, so the default 30000 gives a 30-second limit before
            // the window closes by itself. The countdown begins at Loaded, not here.
            _closeTimer.Interval = System.TimeSpan.FromMilliseconds(timeout);
        }
        #endregion //@ 생성자
        //####################################################################


        #region On_Window_Loaded(object sender, RoutedEventArgs e)
        //********************************************************************
        /// <summary>
        /// On_Window_Loaded(object sender, RoutedEventArgs e)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //********************************************************************
        private void On_Window_Loaded(object sender, RoutedEventArgs e)
        {
            //********************************************************************
            // 대화창 닫기 타이머 시작
            //********************************************************************
            _closeTimer.Start();
        }
        //#####################################################################
        #endregion //@ On_Window_Loaded(object sender, RoutedEventArgs e)


        #region On_CloseTimer_Tick(object sender, EventArgs e)
        //********************************************************************
        /// <summary>
        /// On_CloseTimer_Tick(object sender, EventArgs e)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //********************************************************************
        private void On_CloseTimer_Tick(object sender, System.EventArgs e)
        {
            // A DispatcherTimer ticks on the window's dispatcher thread. The tick closes through
            // CloseDialog so the flag is set first and the Closing handler lets the close through.
            CloseDialog();
        }
        //#####################################################################
        #endregion //@ On_CloseTimer_Tick(object sender, EventArgs e)


        #region private void On_Window_Closing(object sender, CancelEventArgs e)
        //********************************************************************
        /// <summary>
        /// private void On_Window_Closing(object sender, CancelEventArgs e)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //********************************************************************
        private void On_Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_canClose)
            {
                // Cancelling keeps the window open. A close goes through only after CloseDialog
                // has set _canClose.
                e.Cancel = true;
            }
        }
        //#####################################################################
        #endregion //@ private void On_Window_Closing(object sender, CancelEventArgs e)


        #region CloseDialog()
        //********************************************************************
        /// <summary>
        /// CloseDialog()
        /// </summary>
        //********************************************************************
        public void CloseDialog()
        {
            // Invoke runs the block on the window's UI thread and makes a caller on another thread
            // wait until it finishes, so a background task can end the loading window directly.
            this.Dispatcher.Invoke(() =>
            {
                // The flag must be set before Close, because Close raises Closing and the handler
                // would otherwise cancel it.
                _canClose = true;
                // Stopping the timer keeps a later tick from calling CloseDialog again after an
                // early close by the owner.
                _closeTimer.Stop();
                this.Close();
            });
        }
        //#####################################################################
        #endregion //@ CloseDialog()

    }
}
