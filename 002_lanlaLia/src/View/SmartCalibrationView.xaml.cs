/*
 * Builds a smart-calibration view model each time the control becomes visible inside a window. It
 * stops projector monitoring and checks each connected device's support state in parallel while a
 * loading window is shown. It then lists devices with webpage password support first. When the
 * control is hidden, monitoring restarts on every device. Two flags reconcile whichever of
 * OnApplyTemplate or IsVisibleChanged fires first. Command keys raised by the view model are sent
 * either to view model actions or to instruction message dialogs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
    /// <summary>
    /// SmartCalibrationView.xaml 的互動邏輯
    /// </summary>
    public partial class SmartCalibrationView : UserControl
    {
        private Window _parentWnd = null;
        private SmartCalibrationControlVM _vm = null;
        private SmartCalibrationViewDataContextVM _dataContextVM;

        /// <summary>
        /// Set when OnApplyTemplate ran before any visibility change.
        /// </summary>
        private bool _isApplyTemplateFirst = false;
        /// <summary>
        /// Set when a visibility change arrived before OnApplyTemplate, for example when the
        /// control starts out visible.
        /// </summary>
        private bool _isVisibleChangedFirst = false;

        public SmartCalibrationView()
        {
            _dataContextVM = Tool.GlobalControl.MainViewModel.SmartCalibrationViewDataContext;
            InitializeComponent();
        }

        public ObservableCollection<DeviceVM> ProjectorList { get; set; }

        public ViewableCollection<Object> Groups { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // On_IsVisibleChanged does nothing until this is non-null, so any visibility change
            // before this point skips the reload.
            _parentWnd = Window.GetWindow(this);

            if (!_isVisibleChangedFirst)//最初啟動Template
            {
                _isApplyTemplateFirst = true;//紀錄最初啟動是來自OnApplyTemplate
            }
            else//最初啟動是來自IsVisibleChanged
            {
                // Visibility changed first, while _parentWnd was still null, so that reload was
                // skipped and is made up here if the shared context says the view is open.
                if (_dataContextVM.IsVisible)//從IsVisibleChanged檢查是否初始設定為打開
                {
                    Reload();
                }
            }
        }

        private void On_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!_isApplyTemplateFirst)//最初啟動不是來自OnApplyTemplate
            {
                _isVisibleChangedFirst = true;//就有可能是來自初始設定為打開
            }

            if (IsVisible && _parentWnd != null)
            {
                Reload();
            }
            else if (_parentWnd != null)
            {
                // With no view model yet there is nothing to resume, so hiding before the first
                // reload returns here.
                if (_vm == null || _vm.DeviceColle == null)
                {
                    return;
                }

                foreach (var device in _vm.DeviceColle)
                {
                    // Each device restarts monitoring on its own pool task, so hiding the view
                    // does not block the UI thread.
                    var t1 = Task.Run(() => { device.OriginalDevice.StartMonitor(false); });
                }
            }
        }

        private void Reload()
        {
            // BeginInvoke queues the reload on the dispatcher, so the event handler that called it
            // returns first.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Component.LoadingWindow waitDlg = new Component.LoadingWindow(30000);
                waitDlg.Owner = _parentWnd;

                // A fresh view model is made on every reload and replaces the previous one in the
                // shared data context.
                _vm = new SmartCalibrationControlVM();
                _vm.OwnWindow = _parentWnd;
                _vm.CommandAction = On_CommandAction;
                _dataContextVM.SmartCalibrationControl = _vm;
                GD_Root.DataContext = _vm;
                DG_Device.DataContext = _vm;
                // The device list comes from a snapshot of the shared projector list taken at this
                // moment.
                _vm.SetDeviceList(_dataContextVM.ProjectorList.ToList());

                // The work runs off the UI thread, while waitDlg.ShowDialog below keeps the UI
                // responsive until CloseDialog is called.
                Task.Run(() =>
                {
                    //投影機停止擷取影片，並確認是否支援webpage password
                    List<Task> tasks = new List<Task>();
                    foreach (SmartCalibrationDeviceVM device in _vm.DeviceColle)
                    {
                        //先在外層過濾掉離線投影機
                        if (device.OriginalDevice.WorkingStatus == Interface.StateEnum.WorkingStates.Disconnected)
                        {
                            continue;
                        }

                        //再Task中確認會很久的功能
                        var task = Task.Run(() =>
                        {
                            device.OriginalDevice.StopMonitor();
                            device.CheckSupportState();
                        });

                        tasks.Add(task);
                    }

                    //但仍需要等所有投影機都確認完才close LoadingWindow
                    Task.WaitAll(tasks.ToArray(), 30000);

                    waitDlg.CloseDialog();
                });

                waitDlg.ShowDialog();

                // Descending order on a bool puts true first, and OrderBy keeps ties in their
                // original order: flags [false, true, false] for A, B, C become B, A, C.
                _vm.DeviceColle = new ObservableCollection<SmartCalibrationDeviceVM>(_vm.DeviceColle.OrderByDescending(x =>
                    x.IsWebpagePasswordSupport));


                // The grid is pointed at the newly built collection, because the old collection
                // object no longer holds the sorted list.
                DG_Device.ItemsSource = _vm.DeviceColle;
            }));
        }

        private Boolean On_CommandAction(String cmdKey, SmartCalibrationControlVM sender)
        {
            // Unknown keys are ignored, and the method returns true in every case.
            switch (cmdKey)
            {
                case "CmdAF":
                    sender.StartActiveFocus();
                    break;
                case "CmdAFInstruction":
                    ShowInstruction((String)Application.Current.FindResource("str_ActiveFocus"),
                        (String)Application.Current.FindResource("str_ActiveFocusInstructions"));
                    break;
                case "CmdACU":
                    sender.ShowACUSelectPointDialog();
                    break;
                case "CmdACUInstruction":
                    ShowInstruction((String)Application.Current.FindResource("str_ActiveColorUniformity"),
                        (String)Application.Current.FindResource("str_ActiveColorUniformityInstruction"));
                    break;
                case "CmdCA":
                    sender.StartCameraAutoTune();
                    break;
                case "CmdCAInstruction":
                    ShowInstruction((String)Application.Current.FindResource("str_CameraAutoTune"),
                        (String)Application.Current.FindResource("str_CameraAutoTuneInstruction"));
                    break;
                case "CmdHistory":
                    sender.ShowHistoryDialog();
                    break;
            }

            return true;
        }

        private void ShowInstruction(String title, String msg)
        {
            MessageDialog dlg = new MessageDialog();
            dlg.Owner = _parentWnd;
            dlg.MaxWidth = 390;//390=影片最大寬度(376)+兩側Border粗細(4+4)=384 外加GroupBox內Padding(3+3)
            // The dialog cannot grow taller than this control's MinHeight.
            dlg.MaxHeight = this.MinHeight;
            dlg.SizeToContent = SizeToContent.WidthAndHeight;
            dlg.Title = title;
            dlg.Message = msg;
            dlg.IsOKCancel = false;
            dlg.BTN_OK.Visibility = Visibility.Visible;//覆蓋掉IsOKCancel中的OK顯示狀態！
            // Hiding the OK/Cancel panel leaves only the single OK button made visible above.
            dlg.SP_OKCancelButton.Visibility = Visibility.Collapsed;
            dlg.ShowDialog();
        }
    }
}
