/*
 * Refreshes the error list and command history in the shared history view model each time this
 * control is shown. OnApplyTemplate and IsVisibleChanged can arrive in either order, so two flags
 * record which came first. The parent window is captured when the template applies, and a reload
 * waits until that window is known.
 */
using System.Windows;
using System.Windows.Controls;
using lanlaLia.Tool;

using lanlaLia.Model;
using lanlaLia.ViewModel;
using lanlaLia.View.Component;
using lanlaLia.UIClass;

namespace lanlaLia.View
{
    /// <summary>
    /// HistoryView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class HistoryView : UserControl
    {
        private Window _parentWnd = null;
        private HistoryViewDataContextVM _vm = null;

        public HistoryView()
        {
            // The control uses the instance held by GlobalControl.MainViewModel and does not
            // create its own, so Reload fills lists on that shared object.
            _vm = GlobalControl.MainViewModel.HistoryViewDataContext;
            this.InitializeComponent();
        }

        private bool _isApplyTemplateFirst = false;
        private bool _isVisibleChangedFirst = false;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // _parentWnd also marks that the template has been applied: On_IsVisibleChanged does
            // not reload while it is still null.
            _parentWnd = Window.GetWindow(this);
            if(_isVisibleChangedFirst == false)
            {
                _isApplyTemplateFirst = true;
            }
            else
            {
                // A visibility change that came before the template could not reload, because
                // _parentWnd was null then, so the load happens here if the view model reports the
                // view as visible.
                if (_vm.IsVisible)
                {
                    Reload();
                }
            }
        }

        private void On_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(_isApplyTemplateFirst == false)
            {
                _isVisibleChangedFirst = true;
            }
            if (this.IsVisible && _parentWnd != null)
            {
                Reload();
            }
        }
        private void Reload()
        {
            // Error entries are loaded first, then command history, on every reload.
            _vm.LoadErrorList();
            _vm.LoadCommandHistoryList();
        }
    }
}
