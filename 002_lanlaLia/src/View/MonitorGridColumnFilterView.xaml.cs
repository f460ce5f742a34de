/*
 * Shows or hides a column filter panel in step with the IsOpen dependency property and raises
 * bubbling Open and Close routed events for ancestors. Changing IsOpen, for example through a
 * binding, reaches OpenView or CloseView through the property-changed callback. A direct call to
 * those methods sets IsOpen with SetCurrentValue, which keeps any existing binding on it.
 */
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// MonitorGridColumnFilterView.xaml 的互動邏輯
    /// </summary>
    public partial class MonitorGridColumnFilterView : UserControl
    {
        public static readonly RoutedEvent OpenEvent =
            EventManager.RegisterRoutedEvent("Open", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MonitorGridColumnFilterView));

        public event RoutedEventHandler Open
        {
            add { this.AddHandler(OpenEvent, value); }
            remove { this.RemoveHandler(OpenEvent, value); }
        }

        public static readonly RoutedEvent CloseEvent =
            EventManager.RegisterRoutedEvent("Close", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MonitorGridColumnFilterView));

        public event RoutedEventHandler Close
        {
            add { this.AddHandler(CloseEvent, value); }
            remove { this.RemoveHandler(CloseEvent, value); }
        }
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(MonitorGridColumnFilterView), new PropertyMetadata(false, On_IsOpen_PropertChangedy));


        /// <summary>
        /// The callback is registered only for this control type, so d is always a
        /// MonitorGridColumnFilterView. True calls OpenView and false calls CloseView.
        /// </summary>
        static void On_IsOpen_PropertChangedy(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as MonitorGridColumnFilterView;
            var newVal = (bool)e.NewValue;
            var oldVal = (bool)e.OldValue;
            if ( newVal != oldVal)
            {
                if( newVal)
                    obj.OpenView();
                else
                    obj.CloseView();
            }

        }

        public MonitorGridColumnFilterView()
        {
            InitializeComponent();
            // Hidden, unlike Collapsed, keeps the control's layout space while it is closed.
            this.Visibility = Visibility.Hidden;
            // IsOpen already defaults to false, so this assignment does not trigger the changed
            // callback.
            IsOpen = false;
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public void OpenView()
        {
            this.Visibility = Visibility.Visible;
            // SetCurrentValue changes the effective value without replacing a binding on IsOpen.
            // From the callback the value is already true, so this does not re-enter it.
            SetCurrentValue(IsOpenProperty, true);
            // Open bubbles up the visual tree so a parent grid can react without holding a
            // reference to this control.
            this.RaiseEvent(new RoutedEventArgs(OpenEvent));
        }

        public void CloseView()
        {
            // Hidden is used here too, matching the constructor's initial state.
            this.Visibility = Visibility.Hidden;
            SetCurrentValue(IsOpenProperty, false);
            this.RaiseEvent(new RoutedEventArgs(CloseEvent));
        }
    }
}
