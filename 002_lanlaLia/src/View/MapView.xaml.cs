/*
 * Code-behind for the map tab: it draws the selected map with device tiles on it, keeps the device
 * check boxes in step, and forwards toolbar and menu actions to the view model. The constructor
 * takes the shared view model from GlobalControl.MainViewModel.MapViewDataContext. OnApplyTemplate
 * then wires data contexts and collections and does the first map build.
 * On_MapTabView_DataContextChanged is the one rebuild routine; it runs after the template is
 * applied, when the control becomes visible and after a removal. Each device's IsChecked_MapCtrl
 * flag holds the selection, and updatcheckAll turns those flags into the tri-state header check
 * box and the remove button's enabled state. Most other handlers write an Analytics event and then
 * call one view-model method.
 */
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using lanlaLia.View.Component;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace lanlaLia.View
{
    /// <summary>
    /// MapView.xaml 的互動邏輯
    /// </summary>
    public partial class MapView : UserControl
    {
        #region XAML Binding Items

        /// <summary>
        /// These binding properties are assigned in OnApplyTemplate, not in the constructor, so
        /// they stay null until the template has been applied.
        /// </summary>
        public ObservableCollection<DeviceVM> ProjectorList { get; set; }

        public ViewableCollection<Object> Groups { get; set; }

        /// <summary>
        /// 快捷指令列表
        /// </summary>
        public ObservableCollection<FavoriteCommandVM> FavoriteCommandColle { get; set; }

        /// <summary>
        /// 過濾器設定
        /// </summary>
        public MonitorGridColumnFilterVM MonitorGridColumnFilterDataContext { get; set; }

        #endregion

        /// <summary>
        /// Set in OnApplyTemplate; On_IsVisibleChanged treats a null value as "template not applied
        /// yet" and skips the rebuild.
        /// </summary>
        private Window _parentWnd;
        /// <summary>
        /// Set before InitializeComponent runs, so handlers raised while the XAML loads already
        /// find the view model.
        /// </summary>
        private MapViewDataContextVM _vm;
        /// <summary>
        /// Captured once from _vm.MapControl in the constructor; its SelectedMapData drives the map
        /// rebuild and all check-all counting. If _vm.MapControl is replaced later, this field does
        /// not see the change.
        /// </summary>
        private MapControlVM _mapControlVM;

        public MapView()
        {
            _vm = GlobalControl.MainViewModel.MapViewDataContext;
            _mapControlVM = _vm.MapControl;
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Window.GetWindow returns null when the control is not hosted in a window; the field
            // then stays null and visibility changes are ignored.
            _parentWnd = Window.GetWindow(this);

            // These three buttons get the view model directly rather than inheriting a data
            // context from the tree.
            BTN_HistoryOnEmpty.DataContext = _vm;
            BTN_History.DataContext = _vm;
            BTN_CustomCommandDropDown.DataContext = _vm;

             
            MonitorGridColumnFilterDataContext = _vm.MonitorGridColumnFilterDataContext;
            
            ProjectorList = _vm.ProjectorList;
            Groups = _vm.Groups;
            FavoriteCommandColle = _vm.FavoriteCommandColle;
                        
            monitorGrid_MapFilterView.DataContext = MonitorGridColumnFilterDataContext;
            IC_FavoriteList.ItemsSource = FavoriteCommandColle;
                       
            // Both arguments are placeholders; the handler never reads them, so it serves as a
            // plain "rebuild the map" call.
            On_MapTabView_DataContextChanged(null, new DependencyPropertyChangedEventArgs());
        }

        #region Event Methods

        /// <summary>
        /// Rebuilds the map each time the control becomes visible, so map changes made while it was
        /// hidden show up.
        /// </summary>
        private void On_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Skips the rebuild when the control is being hidden, when there is no view model, or
            // before OnApplyTemplate has set _parentWnd.
            if (!(_vm != null && IsVisible) || _parentWnd == null)
                return;
            On_MapTabView_DataContextChanged(null, new DependencyPropertyChangedEventArgs());
        }

        /// <summary>
        /// With a selected map, replaces ZB_MapViewBox's content with a new Grid. The Grid holds
        /// the map image and a Canvas of device tiles. The old Grid and tiles are dropped, not
        /// reused. With no selected map, only the select-all check boxes are cleared.
        /// </summary>
        private void On_MapTabView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ZB_MapViewBox != null && _mapControlVM != null && _mapControlVM.SelectedMapData != null)
            {
                ZB_MapViewBox.Content = null;
                var grid = new Grid();
                // The Grid does not clip, so tiles placed past the image edge still draw. The
                // image itself clips and is shown at its own pixel size, centred horizontally and
                // aligned to the top.
                grid.ClipToBounds = false;
                var image = new Image();
                image.ClipToBounds = true;
                image.HorizontalAlignment = HorizontalAlignment.Center;
                image.VerticalAlignment = VerticalAlignment.Top;
                image.Stretch = Stretch.None;


                // When no image file exists at the stored path, a blank bitmap sized from
                // GetEmptyMapSize stands in for the map image.
                if (!File.Exists(_mapControlVM.SelectedMapData.MapImagePath))
                {
                    var size = _mapControlVM.SelectedMapData.GetEmptyMapSize();
                    // Example: an empty-map size of 800×600 gives a 802×622 bitmap. The stride is
                    // (802·32+7)/8 = 3208 bytes, so the pixel buffer is 622·3208 = 1,995,376
                    // bytes.
                    int width = (int)size.Width + 2;
                    int height = (int)size.Height + 22;
                    int stride = (width * PixelFormats.Bgra32.BitsPerPixel + 7) / 8;
                    // A new byte array is all zeros, and in Bgra32 that means every pixel has zero
                    // alpha, so the bitmap is fully transparent.
                    var pixelBytes = new byte[height * stride];
                    // At 96 DPI one bitmap pixel equals one WPF device-independent unit, so width
                    // and height can be used directly as the box size.
                    image.Source = BitmapSource.Create(width, height, 96.0, 96.0, PixelFormats.Bgra32, null, pixelBytes, stride);

                    ZB_MapViewBox.Width = width;
                    ZB_MapViewBox.Height = height;
                }
                else
                {
                    // With a real image, the box size comes from the stored
                    // MapImageWidth/MapImageHeight, not from the loaded bitmap's own size.
                    image.Source = ImageConverter.BitmapFromPath(_mapControlVM.SelectedMapData.MapImagePath);
                    ZB_MapViewBox.Width = _mapControlVM.SelectedMapData.MapImageWidth;
                    ZB_MapViewBox.Height = _mapControlVM.SelectedMapData.MapImageHeight;
                }

                grid.Children.Add(image);
                ZB_MapViewBox.Content = grid;

                // This offset is added to every tile position whether or not the image file
                // exists. Example: a device at (100, 50) with a shift of (10, 20) lands at Left
                // 110, Top 70.
                var position = _mapControlVM.SelectedMapData.GetEmptyMapShiftPosition();              
                var deviceCanvas = new Canvas();
                deviceCanvas.ClipToBounds = false;
                // The canvas is added after the image, so it draws on top of the map.
                grid.Children.Add(deviceCanvas);

                // Each tile binds to device.OriginalDevice, not to the map's wrapper object. A
                // tile's control buttons reach On_GridViewItem_ControlButtonClicked with that
                // device.
                foreach (var device in _mapControlVM.SelectedMapData.DeviceColle)
                {
                    var item = new GridViewItem();
                    item.Width = 195;
                    item.Height = 127;
                    item.IsMapViewItem = true;
                    item.DataContext = device.OriginalDevice;
                    item.ControlButtonClicked += On_GridViewItem_ControlButtonClicked;

                    deviceCanvas.Children.Add(item);                    
                    Canvas.SetLeft(item, device.PositionX + position.Item1);
                    Canvas.SetTop(item, device.PositionY + position.Item2);
                }

                // Zoom is reset after the new content is in place. updatcheckAll then re-derives
                // the header check state for the newly shown map's devices.
                ZB_MapViewBox.ZoomToOriginal();
                updatcheckAll();
            }
            else
            {
                //將地圖模式的checkbox狀態取消
                if (DG_MapDevice != null)
                {                    
                    // The select-all check box lives inside the DataGrid's header template, so it
                    // is found by walking the visual tree by part name. The lookup yields null if
                    // the grid has not been rendered yet.
                    var headerPanel = LayoutTreeHelper.GetVisualChild2<DataGridColumnHeadersPresenter>(DG_MapDevice, v => v.Name == "PART_ColumnHeadersPresenter");
                    if (headerPanel != null)
                    {
                        //get checkbox
                        var chkBox = LayoutTreeHelper.GetVisualChild2<CheckBox>(headerPanel, v => v.Name == "chkSelectAll");
                        if (chkBox != null)
                        {
                            // Only the two check boxes are cleared here; the devices'
                            // IsChecked_MapCtrl flags are left as they were.
                            CKB_SelAll.IsChecked = chkBox.IsChecked = false;
                        }
                    }
                }

            }
        }

        #endregion
        #region Event Methods - MapView
        /// <summary>
        /// The arrows appear only when the header overflows. Left shows once the offset is past 0,
        /// and right shows until the offset reaches ScrollableWidth. Example: with ScrollableWidth
        /// 120, offset 0 shows only right and offset 120 shows only left. Hidden, not Collapsed,
        /// keeps the arrows' layout space.
        /// </summary>
        private void SV_MapHeader_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (SV_MapHeader.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {                
                if (SV_MapHeader.HorizontalOffset != 0)
                {
                    BTN_MapScrollHeaderLeft.Visibility = Visibility.Visible;
                    BTN_MapScrollHeaderLeft.IsEnabled = true;
                }
                else
                {
                    BTN_MapScrollHeaderLeft.Visibility = Visibility.Hidden;
                    BTN_MapScrollHeaderLeft.IsEnabled = false;
                }

                if (SV_MapHeader.HorizontalOffset != SV_MapHeader.ScrollableWidth)
                {
                    BTN_MapScrollHeaderRight.Visibility = Visibility.Visible;
                    BTN_MapScrollHeaderRight.IsEnabled = true;
                }
                else
                {
                    BTN_MapScrollHeaderRight.Visibility = Visibility.Hidden;
                    BTN_MapScrollHeaderRight.IsEnabled = false;
                }
            }
            else
            {
                BTN_MapScrollHeaderRight.IsEnabled = false;
                BTN_MapScrollHeaderRight.Visibility = Visibility.Hidden;
                BTN_MapScrollHeaderLeft.IsEnabled = false;
                BTN_MapScrollHeaderLeft.Visibility = Visibility.Hidden;
            }
        }

        //地圖模式的地圖群組鍵上一頁
        private void On_BTN_MapScrollHeaderLeft_Click(Object sender, RoutedEventArgs e)
        {
            // Each click moves the header 20 units; ScrollViewer clamps offsets beyond either end.
            SV_MapHeader.ScrollToHorizontalOffset(SV_MapHeader.HorizontalOffset - 20);
        }

        //地圖模式的地圖群組鍵下一頁
        private void On_BTN_MapScrollHeaderRight_Click(Object sender, RoutedEventArgs e)
        {
            SV_MapHeader.ScrollToHorizontalOffset(SV_MapHeader.HorizontalOffset + 20);
        }

        //地圖模式的地圖群組鍵
        private void RadioButton_Click(Object sender, RoutedEventArgs e)
        {
            // The clicked radio button's DataContext is the map to select. This handler does not
            // call On_MapTabView_DataContextChanged; it only changes the selection and refreshes
            // the check-all state.
            RadioButton rb = sender as RadioButton;
            MapDataVM mapVm = rb.DataContext as MapDataVM;
             _mapControlVM.SelectedMapData = mapVm;
            updatcheckAll();
        }

        /// <summary>
        /// Marks the wheel event handled and re-raises a copy on the DataGrid's parent, so the
        /// outer container scrolls instead of the grid. Any exception is swallowed; the event then
        /// stays handled and nothing scrolls.
        /// </summary>
        private void On_DG_MapDevice_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                var source = ((Control)sender).Parent as UIElement;
                source.RaiseEvent(eventArg);
            }
            catch (Exception)
            {
            }
        }

        private void On_MonitorGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            DataGridHelper.SwitchSorting(sender, e);
        }

        private void WebControl_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the row selected in DG_MapDevice, not on the checked devices.
            DeviceVM device = DG_MapDevice.SelectedItem as DeviceVM;

            if (device == null)
                return;

            if (device.Status != 5)
            {
                System.Diagnostics.Process.Start("http://" + device.IpAddress);
            }
            else
            {
                var resAppErrorNotConnected = Application.Current.FindResource("str_ErrorNotConnected");
                String strError = (String)resAppErrorNotConnected;
                MessageDialog.Show(strError, "", false, null);
            }
        }

        #region Event Methods - MapView Tool

        /// <summary>
        /// Copies the toolbar check box's state onto the grid header check box, then runs the
        /// header's own click logic with it as sender. If the header box is not found, nothing else
        /// happens.
        /// </summary>
        private void On_CKB_SelAll_Click(object sender, RoutedEventArgs e)
        {
            var headerPanel = LayoutTreeHelper.GetVisualChild2<DataGridColumnHeadersPresenter>(DG_MapDevice, v => v.Name == "PART_ColumnHeadersPresenter");
            if (headerPanel != null)
            {
                //get checkbox
                var chkBox = LayoutTreeHelper.GetVisualChild2<CheckBox>(headerPanel, v => v.Name == "chkSelectAll");
                if (chkBox != null)
                {
                    chkBox.IsChecked = CKB_SelAll.IsChecked;
                    chkSelectAll_Click(chkBox, null);
                }
            }
        }

        /// <summary>
        /// Applies the header state to every device in the selected map's OriginaleDeviceColle,
        /// using a copy of that collection. The indeterminate state is treated as "clear all" and
        /// is forced back to false, so clicking a partly checked box unchecks everything.
        /// </summary>
        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chkBox = sender as CheckBox;
            List<DeviceVM> deviceList = new List<DeviceVM>();
            deviceList.AddRange(_mapControlVM.SelectedMapData.OriginaleDeviceColle);
            Action<Boolean> Selecting = delegate(Boolean bSet)
            {
                deviceList.ForEach(p => p.IsChecked_MapCtrl = bSet);
            };
            if (chkBox.IsChecked == null)
            {
                Selecting(false);
                chkBox.IsChecked = false;
            }
            else if (chkBox.IsChecked == true)
            {
                Selecting(true);
                chkBox.IsChecked = true;
            }
            else
                Selecting(false);
            // Refreshed after every branch so the remove button matches the new check state.
            UpdateOperationButtonEnable();
        }

        /// <summary>
        /// Recomputes the tri-state header from the selected map's devices. None checked or no
        /// devices gives false, all checked gives true, and anything else gives null. Example: 3
        /// devices with 2 checked gives null. SelectedMapData must be set, since it is read without
        /// a check.
        /// </summary>
        private void updatcheckAll()
        {
            DataGridColumnHeadersPresenter headerPanel = null;
            List<DeviceVM> deviceList = new List<DeviceVM>();
            headerPanel = LayoutTreeHelper.GetVisualChild2<DataGridColumnHeadersPresenter>(DG_MapDevice, v => v.Name == "PART_ColumnHeadersPresenter");
            deviceList.AddRange(_mapControlVM.SelectedMapData.OriginaleDeviceColle);
            if (headerPanel != null)
            {
                //get checkbox
                var chkBox = LayoutTreeHelper.GetVisualChild2<CheckBox>(headerPanel, v => v.Name == "chkSelectAll");
                if (chkBox != null)
                {
                    int checkCount = deviceList.FindAll(p => p.IsChecked_MapCtrl == true).Count();
                    int deviceCount = deviceList.Count();

                    if (checkCount == 0 || deviceCount == 0)
                        chkBox.IsChecked = false;
                    else if (checkCount == deviceCount)
                        chkBox.IsChecked = true;
                    else
                        chkBox.IsChecked = null;

                    // Keeps the toolbar check box showing the same state as the grid header.
                    CKB_SelAll.IsChecked = chkBox.IsChecked;
                }
            }
            // Runs even when the header check box is not found, so the remove button still follows
            // the flags.
            UpdateOperationButtonEnable();
        }

        //通用指令欄位、與刪除按鈕啟用功能
        private void UpdateOperationButtonEnable()
        {
            // The remove button is enabled exactly when the map control reports at least one
            // checked device.
            Int32 iDeviceNum = _mapControlVM.GetCheckDeviceColletion().Count;
            if (iDeviceNum > 0)
            {
                BTN_DeviceRemove.IsEnabled = true;
            }
            else
            {
                BTN_DeviceRemove.IsEnabled = false;
            }
        }

        /// <summary>
        /// A row check box writes its device's flag, then the header and remove button are
        /// recounted. The row's DataContext is expected to be a DeviceVM.
        /// </summary>
        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chkBox = sender as CheckBox;
            if (chkBox == null)
                return;

            DeviceVM deviceVm = chkBox.DataContext as DeviceVM;
            deviceVm.IsChecked_MapCtrl = true;
            updatcheckAll();
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chkBox = sender as CheckBox;
            if (chkBox == null)
                return;

            DeviceVM deviceVm = chkBox.DataContext as DeviceVM;
            deviceVm.IsChecked_MapCtrl = false;
            updatcheckAll();
        }

        #region Remote Control
        //移除功能
        private void On_BTN_MapDeviceRemove_Click(Object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MapView_Device_Delete);
            // Order matters here. The checked devices are removed first, then the map is rebuilt
            // so their tiles disappear, and then the check state is recounted.
            _vm.RemoveCheckedDevice();
            On_MapTabView_DataContextChanged(null, new DependencyPropertyChangedEventArgs());
            updatcheckAll();
        }

        private void On_BTN_MapZoomOut_Click(Object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MapView_ZoomOut);
            Point pu = new Point(ZB_MapViewBox.ActualWidth / 2, ZB_MapViewBox.ActualHeight / 2);
            Point pm = new Point(pu.X + ZB_MapViewBox.TranslateX, pu.Y + ZB_MapViewBox.TranslateY);
            // Despite its name this handler zooms in (its button is labelled so): it raises the
            // zoom by 0.1. The factor is relative to the current zoom: at 1.0 it gives 1.1, at 0.5 it gives 1.2. Zooming
            // happens around the viewport centre mapped into content space.
            double zoomFactor = (ZB_MapViewBox.Zoom + 0.1) / ZB_MapViewBox.Zoom;
            ZB_MapViewBox.DoZoom(zoomFactor, pu, pm, pm);
        }

        private void On_BTN_MapZoomIn_Click(Object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MapView_ZoomIn);
            Point pu = new Point(ZB_MapViewBox.ActualWidth / 2, ZB_MapViewBox.ActualHeight / 2);
            Point pm = new Point(pu.X + ZB_MapViewBox.TranslateX, pu.Y + ZB_MapViewBox.TranslateY);
            // Zooms out by 0.1 relative to the current zoom. At 1.0 the factor is 0.9, and at 0.5
            // it is 0.4/0.5 = 0.8.
            double zoomFactor = (ZB_MapViewBox.Zoom - 0.1) / ZB_MapViewBox.Zoom;
            ZB_MapViewBox.DoZoom(zoomFactor, pu, pm, pm);
        }

        private void On_BTN_MapZoomFit_Click(Object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MapView_ZoomToOriginal);
            ZB_MapViewBox.ZoomToOriginal();
        }

        private void On_BTN_ScaleToSmall_Click(Object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MapView_CollapseAll);
            // Collapsing and expanding act on all tiles through the map control view model; the
            // canvas is not rebuilt.
            _mapControlVM.ScaleToSmallAll();
        }

        private void On_BTN_ScaleToBig_Click(Object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MapView_ExpandAll);
            _mapControlVM.ScaleToBigAll();
        }

        private void On_BTN_FavorScrollLeft_Click(Object sender, RoutedEventArgs e)
        {
            // The favourites strip scrolls 20 units per click, like the map header.
            SV_FavorList.ScrollToHorizontalOffset(SV_FavorList.HorizontalOffset - 20);
        }

        private void On_BTN_FavorScrollRight_Click(Object sender, RoutedEventArgs e)
        {
            SV_FavorList.ScrollToHorizontalOffset(SV_FavorList.HorizontalOffset + 20);
        }

        /// <summary>
        /// Reads only SV_FavorList. Unlike the map-header handler, it toggles IsEnabled and never
        /// changes the arrows' visibility.
        /// </summary>
        private void On_SV_MapHeader_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            if (SV_FavorList.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {                
                if (SV_FavorList.HorizontalOffset != 0)
                {
                    BTN_FavorScrollLeft.IsEnabled = true;
                }
                else
                {
                    BTN_FavorScrollLeft.IsEnabled = false;
                }

                if (SV_FavorList.HorizontalOffset != SV_FavorList.ScrollableWidth)
                {
                    BTN_FavorScrollRight.IsEnabled = true;
                }
                else
                {
                    BTN_FavorScrollRight.IsEnabled = false;
                }
            }
            else
            {
                BTN_FavorScrollRight.IsEnabled = false;
                BTN_FavorScrollLeft.IsEnabled = false;
            }
        }

        /// <summary>
        /// Widens the filter row by the distance scrolled, so it spans the visible grid plus the
        /// part scrolled away. Example: ActualWidth 900 at offset 150 gives 1050. At offset 0 it
        /// returns early, so the last width is kept.
        /// </summary>
        private void On_SV_DeviceList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.HorizontalOffset == 0)
                return;
            double newWidth = e.HorizontalOffset; //hOffset表示GD_MapDataView被卷去多少距離
            GD_CloumnFilter.Width = GD_MapDataView.ActualWidth + newWidth;
        }

        private void On_BTN_LensSettings_Clicked(Object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MapView_LensSetting);
            // The lens dialog lists every projector. Devices checked on the map start pre-checked,
            // matched by reference through OrigDevice; checked devices with no match are skipped.
            List<DeviceVM> listDevices = new List<DeviceVM>(_vm.ProjectorList);          
            LensSettingControlVM vm = new LensSettingControlVM(listDevices);
            foreach (var d in _vm.MapControl.GetCheckDeviceColletion())
            {
                var lensSettingDeviceVm = vm.DeviceColle.FirstOrDefault(x => x.OrigDevice == d);
                if (lensSettingDeviceVm != null)
                {
                    lensSettingDeviceVm.IsCheckedInit = true;
                }
            }
            _vm.ParentVM.ShowLensSettingDialog(vm);
        }

        /// <summary>
        /// Rebuilds the input-source submenu when it is initialised. Each item shows the display
        /// string and carries the source's write number as a string in Tag; both reach the view
        /// model through On_BTN_DropDwon_InputSource_Clicked.
        /// </summary>
        private void On_InputSourceMenuItem_Initialized(object sender, EventArgs e)
        {
            if (!(sender is MenuItem item))
                return;
            item.Items.Clear();
            var list = InputSourceEnumerator.CreateInputSourceHeaderList();
            foreach (var src in list)
            {
                var menuItem = new MenuItem()
                {
                    Header = InputSourceEnumerator.GetString(src),
                    Tag = InputSourceEnumerator.ConvertWriteNumber(src).ToString()
                };
                menuItem.Click += On_BTN_DropDwon_InputSource_Clicked;
                item.Items.Add(menuItem);
            }
        }
        private void On_BTN_CustomCommandItem_Click(Object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
                return;
            // The item template binds Tag to the ancestor ContextMenu, so clicking a command closes
            // the dropdown. Commands are not sent here.
            ContextMenu menu = button.Tag as ContextMenu;
            if (menu == null)
                return;
            menu.IsOpen = false;
        }

        private void On_BTN_Favorite_Click(Object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MapView_OpenFavorite);
            // Opening the favourite selection dialog is left entirely to the view model.
            _vm.ShowFavoriteSelectDialog();
        }

        private void On_Cmdtxt_PreviewKeyUp(Object sender, KeyEventArgs e)
        {
            // Pressing Return sends the typed command. The null arguments are fine because
            // Btn_Send_Click reads neither.
            if ((e.Key == Key.Return))
            {
                Btn_Send_Click(null, null);
            }
        }

        private void Btn_Send_Click(Object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MapView_SendCommand);
            // Sends the raw text box content, tagged with the Normal click source.
            _vm.SendInputCommand(cmdtxt.Text, CommandFromEnumerator.ClickEnum.Normal);
        }

        private void On_BTN_DropDwon_Power_Clicked(Object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                // The Tag must be a string; "0" sends power off, "1" sends power on, and any other
                // value is ignored.
                String tag = (String)menuItem.Tag;
                switch (tag)
                {
                    case "0": //「關」選項
                        Analytics.WriteEvent(AnalyticsEvents.MapView_DropDown_PowerOFF);
                        _vm.SendPowerCommands(StateEnum.PowerStates.Off, CommandFromEnumerator.ClickEnum.DropDownMenu);
                        break;
                    case "1": //「開」選項
                        Analytics.WriteEvent(AnalyticsEvents.MapView_DropDown_PowerON);
                        _vm.SendPowerCommands(StateEnum.PowerStates.On, CommandFromEnumerator.ClickEnum.DropDownMenu);
                        break;
                }
            }
        }

        private void On_BTN_DropDown_WOL_Clicked(Object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MapView_DropDown_WOL);
            // Wake-on-LAN goes through the view model with the drop-down source tag.
            _vm.SendWOL(CommandFromEnumerator.ClickEnum.DropDownMenu);
        }

        private void On_BTN_DropDwon_InputSource_Clicked(Object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                // The header text is both the analytics payload and the display name passed on.
                // The Tag carries the numeric code set up in On_InputSourceMenuItem_Initialized.
                var data = new Dictionary<string, string>()
                {
                    { "Data", menuItem.Header.ToString() }

                };
                Analytics.WriteEvent(AnalyticsEvents.MapView_DropDown_InputSource, data);
                _vm.SendSwitchInputSourceCommands(menuItem.Header.ToString(), (String)menuItem.Tag, CommandFromEnumerator.ClickEnum.DropDownMenu);
            }
        }

        private void On_BTN_DropDown_AVMute_Clicked(Object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                // Same "0"/"1" tag scheme as the power menu, mapped to the AV mute states.
                String tag = (String)menuItem.Tag;
                switch (tag)
                {
                    case "0": //「關」選項
                        Analytics.WriteEvent(AnalyticsEvents.MapView_DropDown_AVMuteOFF);
                        _vm.SendMuteCommands(StateEnum.MuteStates.AVmuteOff, CommandFromEnumerator.ClickEnum.DropDownMenu);
                        break;
                    case "1": //「開」選項
                        Analytics.WriteEvent(AnalyticsEvents.MapView_DropDown_AVMuteON);
                        _vm.SendMuteCommands(StateEnum.MuteStates.AVmuteOn, CommandFromEnumerator.ClickEnum.DropDownMenu);
                        break;
                }
            }
        }

        private void On_BTN_DropDown_Mute_Clicked(Object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                // Same tag scheme, mapped to the audio-only mute states.
                String tag = (String)menuItem.Tag;
                switch (tag)
                {
                    case "0": //「關」選項
                        Analytics.WriteEvent(AnalyticsEvents.MapView_DropDown_MuteOFF);
                        _vm.SendMuteCommands(StateEnum.MuteStates.AmuteOff, CommandFromEnumerator.ClickEnum.DropDownMenu);
                        break;
                    case "1": //「開」選項
                        Analytics.WriteEvent(AnalyticsEvents.MapView_DropDown_MuteON);
                        _vm.SendMuteCommands(StateEnum.MuteStates.AmuteOn, CommandFromEnumerator.ClickEnum.DropDownMenu);
                        break;
                }
            }
        }

        private void On_BTN_DropDown_BroadcastSend_Clicked(Object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MapView_DropDown_BroadcastSend);
            // The broadcast send and clear commands carry no data from the menu item.
            _vm.SendBroadcastMessageCommand(CommandFromEnumerator.ClickEnum.DropDownMenu);
        }

        private void On_BTN_DropDown_BroadcastClear_Clicked(Object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.MapView_DropDown_BroadcastStop);
            _vm.ClearBroadcastMessageCommand(CommandFromEnumerator.ClickEnum.DropDownMenu);
        }

        /// <summary>
        /// Handles a button on one map tile. The device is wrapped in a one-item collection, and
        /// the command goes straight to ParentVM with a source string formatted for GridItem. A
        /// null device sends nothing, and commands without a case here are ignored.
        /// </summary>
        private void On_GridViewItem_ControlButtonClicked(GridViewItem sender, DeviceVM device, CommandFromEnumerator.CommandEnum cmd, String parameter)
        {
            ObservableCollection<DeviceVM> deviceColle = new ObservableCollection<DeviceVM>();
            deviceColle.Add(device);
            string from = _vm.FormatCommandFrom(CommandFromEnumerator.ClickEnum.GridItem);
            if (device != null)
            {
                switch (cmd)
                {
                    case CommandFromEnumerator.CommandEnum.PowerON: //電源開
                        _vm.ParentVM.SendPowerCommands(deviceColle, StateEnum.PowerStates.On, from);
                        break;
                    case CommandFromEnumerator.CommandEnum.PowerOFF: //電源關
                        _vm.ParentVM.SendPowerCommands(deviceColle, StateEnum.PowerStates.Off, from);
                        break;
                    case CommandFromEnumerator.CommandEnum.InputSource: //切換訊號源
                        // The parameter must hold at least one comma. Example: "A,B" passes "A" as
                        // the source name and "B" as its code.
                        string[] strArray = parameter.Split(',');
                        _vm.ParentVM.SendSwitchInputSourceCommands(deviceColle, strArray[0], strArray[1], from);
                        break;
                    case CommandFromEnumerator.CommandEnum.AVMuteON: //AV靜音開
                        _vm.ParentVM.SendMuteCommands(deviceColle, StateEnum.MuteStates.AVmuteOn, from);
                        break;
                    case CommandFromEnumerator.CommandEnum.AVMuteOFF: //AV靜音關
                        _vm.ParentVM.SendMuteCommands(deviceColle, StateEnum.MuteStates.AVmuteOff, from);
                        break;
                }
            }
        }
        #endregion
        #endregion
    }

    #endregion
}
