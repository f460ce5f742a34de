/*
 * Shows a timed message toast. Show makes the control visible, raises ShowMessage and starts a
 * timer whose tick calls Close, which raises ClosingMessage. ClosedMessage comes last, from the
 * handler for a closing storyboard's Completed event, so listeners can tell a fading toast from a
 * finished one. The IsClose dependency property mirrors this state and can also drive it, because
 * its change callback calls Show or Close. Show and Close in turn set IsClose, so the two paths
 * re-enter each other once. One _closeTimer serves every show, and each Show sets a new interval
 * on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// MessageToastControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MessageToastControl : UserControl
    {
        //####################################################################
        // 라우티드 이벤트
        //####################################################################
        public static readonly RoutedEvent ShowMessageEvent =
            EventManager.RegisterRoutedEvent("ShowMessage", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MessageToastControl));
        /// <summary>
        /// All three events bubble, so a parent element can handle them without a reference to the
        /// toast.
        /// </summary>
        public static readonly RoutedEvent ClosingMessageEvent =
            EventManager.RegisterRoutedEvent("ClosingMessage", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MessageToastControl));
        public static readonly RoutedEvent ClosedMessageEvent =
            EventManager.RegisterRoutedEvent("ClosedMessage", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MessageToastControl));
        //####################################################################
        
        //####################################################################
        // 종속성 프로퍼티
        //####################################################################
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(MessageToastControl), new PropertyMetadata(null));
        public static readonly DependencyProperty MessageTextProperty =
            DependencyProperty.Register("MessageText", typeof(string), typeof(MessageToastControl), new PropertyMetadata(""));
        /// <summary>
        /// Display time in milliseconds. The property default is 1000, while Show(string, int) uses
        /// its own default of 3000.
        /// </summary>
        public static readonly DependencyProperty ShowTimeMillisecondProperty =
            DependencyProperty.Register("ShowTimeMillisecond", typeof(int), typeof(MessageToastControl), new PropertyMetadata(1000));
        /// <summary>
        /// Defaults to true, matching the hidden state set in the constructor. The callback turns
        /// later changes into calls to Show or Close.
        /// </summary>
        public static readonly DependencyProperty IsCloseProperty =
            DependencyProperty.Register("IsClose", typeof(bool), typeof(MessageToastControl), new PropertyMetadata(true, On_IsClose_PropertyChanged));

        //####################################################################
        
        #region 생성자
        //********************************************************************
        /// <summary>
        /// 생성자
        /// </summary>
        //********************************************************************
        public MessageToastControl()
        {
            InitializeComponent();

            // One timer per control; its tick only ever calls Close.
            _closeTimer = new DispatcherTimer();
            _closeTimer.Tick += On_CloseTimer_Tick;
            // Hidden rather than Collapsed keeps the toast's layout space reserved while no
            // message is shown.
            this.Visibility = Visibility.Hidden;

        }
        #endregion //@ 생성자
        //####################################################################
        

        //####################################################################
        
        #region 라우티드 이벤트
        //********************************************************************
        /// <summary>
        /// 안내 메시지가 보여지기 시작하였을 때 발생
        /// </summary>
        //********************************************************************
        public event RoutedEventHandler ShowMessage
        {
            // These custom accessors route the CLR event through the routed event system, so
            // handlers added with += and handlers on ancestors receive the same raised events.
            add { this.AddHandler(ShowMessageEvent, value); }
            remove { this.RemoveHandler(ShowMessageEvent, value); }
        }
        //********************************************************************
        /// <summary>
        /// 안내 메시지가 사라지고 있을 때 발생
        /// </summary>
        //********************************************************************
        public event RoutedEventHandler ClosingMessage
        {
            add { this.AddHandler(ClosingMessageEvent, value); }
            remove { this.RemoveHandler(ClosingMessageEvent, value); }
        }
        //********************************************************************
        /// <summary>
        /// 안내 메시지가 완전히 닫혔을 때 발생
        /// </summary>
        //********************************************************************
        public event RoutedEventHandler ClosedMessage
        {
            add { this.AddHandler(ClosedMessageEvent, value); }
            remove { this.RemoveHandler(ClosedMessageEvent, value); }
        }
        #endregion //@ 라우티드 이벤트
        //####################################################################


        #region Icon
        //********************************************************************
        /// <summary>
        /// Icon
        /// </summary>
        //********************************************************************
        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
        #endregion //@ Icon
        //####################################################################

        #region MessageText
        //********************************************************************
        /// <summary>
        /// MessageText
        /// </summary>
        //********************************************************************
        public string MessageText
        {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }
        #endregion //@ MessageText
        //####################################################################
        
        #region ShowTimeMillisecond
        //********************************************************************
        /// <summary>
        /// ShowTimeMillisecond
        /// </summary>
        //********************************************************************
        public int ShowTimeMillisecond
        {
            get { return (int)GetValue(ShowTimeMillisecondProperty); }
            set { SetValue(ShowTimeMillisecondProperty, value); }
        }
        #endregion //@ ShowTimeMillisecond
        //####################################################################
        
        #region IsClose
        //********************************************************************
        /// <summary>
        /// IsClose
        /// </summary>
        //********************************************************************
        public bool IsClose
        {
            get { return (bool)GetValue(IsCloseProperty); }
            set { SetValue(IsCloseProperty, value); }
        }
        #endregion //@ IsClose
        //####################################################################
        
        //####################################################################
        
        #region Show
        //********************************************************************
        /// <summary>
        /// 안내 메시지를 보여준다.
        /// </summary>
        //********************************************************************
        public void Show()
        {
            // Only Show makes the control visible.
            this.Visibility = Visibility.Visible;
            // When IsClose was true, this assignment runs On_IsClose_PropertyChanged, which calls
            // Show again. The nested call finds IsClose already false, raises ShowMessage and
            // starts the timer. This outer call then does both once more.
            IsClose = false;
            this.RaiseEvent(new RoutedEventArgs(ShowMessageEvent));
            
            // The interval is read at each Show, so a ShowTimeMillisecond changed between shows
            // takes effect. For example, Show(msg) with its default showTime closes after about
            // 3000 ms.
            _closeTimer.Interval = System.TimeSpan.FromMilliseconds(ShowTimeMillisecond);
            _closeTimer.Start();
        }
        #endregion //@ Show
        //####################################################################

        #region Show(string msg)
        //********************************************************************
        /// <summary>
        /// 안내 메시지를 보여준다.
        /// </summary>
        /// <param name="msg">보여줄 메시지</param>
        //********************************************************************
        public void Show(string msg, int showTime = 3000)
        {
            // Sets the text and duration first so that the parameterless Show picks them up.
            MessageText = msg;
            ShowTimeMillisecond = showTime;
            this.Show();
        }
        #endregion //@ Show(string msg)
        //####################################################################

        #region Close
        //********************************************************************
        /// <summary>
        /// 안내 메시지를 숨긴다.
        /// </summary>
        //********************************************************************
        public void Close()
        {
            // Same re-entry as in Show: if IsClose was false, the callback calls Close again, so
            // ClosingMessage is raised by the nested call and again here.
            IsClose = true;
            // DispatcherTimer repeats until stopped; stopping it here makes each show end with a
            // single tick.
            _closeTimer.Stop();
            // This method does not change Visibility. Listeners see the close through IsClose and
            // the ClosingMessage event.
            this.RaiseEvent(new RoutedEventArgs(ClosingMessageEvent));
        }
        #endregion //@ Close
        //####################################################################

        #region static void On_IsClose_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        //********************************************************************
        /// <summary>
        /// static void On_IsClose_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        //********************************************************************
        private static void On_IsClose_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and registered for this type, so the instance comes from d.
            MessageToastControl messageBox = d as MessageToastControl;

            bool newValue = (bool)e.NewValue;
            bool oldValue = (bool)e.OldValue;
            // Setting IsClose from outside, e.g. through a binding, runs Show when it turns false
            // and Close when it turns true. Show then uses the current MessageText and
            // ShowTimeMillisecond.
            if (newValue != oldValue)
            {
                if (newValue == true)
                    messageBox.Close();
                else
                    messageBox.Show();
            }
        }
        //####################################################################
        #endregion //@ static void On_IsClose_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        //####################################################################
        
        //####################################################################

        #region On_CloseTimer_Tick(object sender, EventArgs e)
        //********************************************************************
        /// <summary>
        /// On_CloseTimer_Tick(object sender, EventArgs e)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //********************************************************************
        private void On_CloseTimer_Tick(object sender, EventArgs e)
        {
            // The timer ticks on the UI dispatcher, so Close runs on the control's own thread.
            this.Close();
        }
        //####################################################################
        #endregion //@ On_CloseTimer_Tick(object sender, EventArgs e)
        //####################################################################
        
        #region On_CloseStoryboard_Completed(object sender, EventArgs e)
        //********************************************************************
        /// <summary>
        /// On_CloseStoryboard_Completed(object sender, EventArgs e)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //********************************************************************
        private void On_CloseStoryboard_Completed(object sender, EventArgs e)
        {
            // Raised when the closing storyboard finishes, after ClosingMessage, to mark the toast
            // as fully gone.
            this.RaiseEvent(new RoutedEventArgs(ClosedMessageEvent));
        }
        #endregion
        //####################################################################
        

        //####################################################################
        // 필드
        //####################################################################
        private DispatcherTimer _closeTimer;
        //####################################################################

    }
}
