/*
 * Shows the OSD lock device grid and sends lock, unlock and history commands from the shared
 * data-context view model back into that view model. Each time the view becomes visible, it checks
 * the password status of all devices under a modal loading window. On hiding, it disposes the view
 * model and clears _isInitialized, so the next show checks again. OnApplyTemplate must run first,
 * since it sets the parent window the visibility handler tests.
 */
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.ViewModel;
using lanlaLia.View.Component;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// OSDLockView.xaml 的互動邏輯
    /// </summary>
    public partial class OSDLockView : UserControl
    {
        private Window? _parentWnd;
        private OSDLockViewDataContextVM _dataContextVM;
        private bool _isInitialized;

        public OSDLockView()
        {
            _isInitialized = false;
            _dataContextVM = GlobalControl.MainViewModel.OSDLockViewDataContext;
            _dataContextVM.CommandAction = On_DataContext_CommandAction;
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _parentWnd = Window.GetWindow(this);

            _dataContextVM.Init();

            DG_DeviceList.ItemsSource = _dataContextVM.DeviceColle;
        }

        private void On_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_parentWnd == null || _dataContextVM == null)
            {
                return; //View is initialization
            }
            else if (this.IsVisible)
            {
                CheckAllDevicePasswordStatus();
                _isInitialized = true;
            }
            else
            {//Hidden view 
                _dataContextVM.Dispose();
                _isInitialized = false;
            }
        }

        /// <summary>
        /// Returns false only for a null sender. Every other key returns true, and unrecognized
        /// keys do nothing.
        /// </summary>
        private bool On_DataContext_CommandAction(string cmdKey, OSDLockViewDataContextVM sender)
        {
            if (sender == null)
                return false;

            switch (cmdKey)
            {
                case "CmdLock":
                    sender.SetOSDLock(true);
                    break;

                case "CmdUnlock":
                    sender.SetOSDLock(false);
                    break;

                case "CmdHistory":
                    sender.ShowHistory();
                    break;
            }
            return true;
        }

        private void CheckAllDevicePasswordStatus()
        {
            // Skips a repeat check while the view stays initialized. The visibility handler sets
            // the flag right after this call queues its work.
            if (_isInitialized)
                return;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _dataContextVM.Init();
                DG_DeviceList.ItemsSource = _dataContextVM.DeviceColle;

                var wnd = new LoadingWindow(3 * 10 * 1000);
                wnd.Owner = _dataContextVM.ParentVM.MainOwner;
                Task.Run(() =>
                {
                    // SpinUntil with a condition that never holds just waits 100 ms, letting
                    // ShowDialog below open the window before CloseDialog runs.
                    System.Threading.SpinWait.SpinUntil(() => false, 100);
                    _dataContextVM.CheckAllPasswordStatus().Wait();
                    wnd.CloseDialog();
                });
                // ShowDialog blocks this dispatcher callback until the worker closes the window.
                wnd?.ShowDialog();
            }));
        }
    }
}
