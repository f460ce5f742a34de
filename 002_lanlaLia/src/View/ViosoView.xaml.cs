/*
 * Code-behind for a user control that takes its view model from the global main view model,
 * records its hosting window once the template is applied, and keeps the console scroll view
 * showing the newest text.
 */
using lanlaLia.Tool;

using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    public partial class ViosoView : UserControl
    {
        private Window _parentWnd;

        private readonly ViewModel.ViosoViewDataContextVM _vm;


        public ViosoView()
        {
            _vm = GlobalControl.MainViewModel.ViosoViewDataContext;
            InitializeComponent();


        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Window.GetWindow returns null when the control is not yet inside a window, so the
            // visibility handler checks this field first.
            _parentWnd = Window.GetWindow(this);
        }

        private void On_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_vm != null && IsVisible && _parentWnd != null)
            {
            }
        }

        private void On_TxtConsole_TextChanged(object sender, TextChangedEventArgs e)
        {
            SV_Console.ScrollToBottom();
        }
    }
}
