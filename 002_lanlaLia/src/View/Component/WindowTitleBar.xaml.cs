/*
 * Lets the user drag the hosting window by holding the left button over the title bar. On its
 * first load the control finds the parent window once. Mouse moves with the button held then call
 * DragMove, and a move with the button up resets the flag.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// WindowTitleBar.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WindowTitleBar : UserControl
    {
        private bool _isMouseDownOnMove = false;

        public static readonly DependencyProperty TitleTextProperty =
             DependencyProperty.Register("TitleText", typeof(string), typeof(WindowTitleBar),
             new PropertyMetadata(""));

        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }

        private Window _parentWnd = null;
        private bool _isInitialized = false;

        public WindowTitleBar()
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

            _isInitialized = true;
        }

        private void On_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The first pressed move only sets the flag, and moves after that call DragMove,
                // which runs until the button is released. The next move with the button up clears
                // the flag.
                if (_isMouseDownOnMove)
                    _parentWnd.DragMove();
                else
                    _isMouseDownOnMove = true;
            }
            else
            {
                _isMouseDownOnMove = false;
            }
        }
    }
}
