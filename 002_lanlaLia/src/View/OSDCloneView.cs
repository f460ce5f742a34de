/*
 * Shows the OSD clone control, whose view model comes from the shared main view model. Each time
 * the view becomes visible inside a window, the device list is refilled from the current projector
 * list.
 */
using lanlaLia.Tool;
using lanlaLia.View;
using lanlaLia.View.Component;
using lanlaLia.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// OSDCloneView.xaml 的互動邏輯
    /// </summary>
    public partial class OSDCloneView : UserControl
    {
        private Window? _parentWnd;
        private OSDCloneViewDataContextVM _dataContextVM;
        private OSDCloneControlVM? _vm = null;

        public OSDCloneView()
        {
            _dataContextVM = GlobalControl.MainViewModel.OSDCloneViewDataContext;
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _parentWnd = Window.GetWindow(this);

            _dataContextVM.Init();

            _vm = _dataContextVM.OSDCloneControl;
            GD_Root.DataContext = _vm;//GD_Root is UI obj. This binding the _vm to datacontext of the UI obj and pass to binding 
        }

        private void On_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible && _parentWnd != null)
            {
                // _parentWnd is set only in OnApplyTemplate, which also sets _vm, so the check
                // above guards this dereference. Clearing first keeps projectors from being listed
                // twice.
                _vm!.DeviceList.Clear();
                _vm.DeviceList.AddRange(_dataContextVM.ProjectorList);

            }
        }
    }
}
