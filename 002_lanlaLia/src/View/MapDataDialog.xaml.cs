/*
 * Runs a modal window that creates a new map or edits a working copy of an existing one. The user
 * picks a background picture, drags devices or whole group tags onto it, sets a country and state,
 * and removes or sends commands to placed devices. The constructor builds the drag source and
 * flags each device as on this map or on another map, and Window_Loaded places a ZoomBox tile for
 * each device already on the map. Tiles are kept both in _deviceItem and in GD_MapContent, and
 * On_Image_SizeChanged resizes them with the picture. Saving sets DialogResult true and returns
 * the working copy through ResultData; any other close lets Window_Closing undo the session's
 * device bindings and return the map that was passed in.
 */
using Microsoft.Win32;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using lanlaLia.View.Component;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace lanlaLia.View
{
    public partial class MapDataDialog : Window
    {
        /// <summary>
        /// Working view model bound as DataContext; in edit mode it is the result of Clone(), while
        /// _oldMap keeps the map that was passed in.
        /// </summary>
        private MapDataVM _vm;
        /// <summary>
        /// Zoom factor applied to _origBitmap; choosing a new picture resets it to 1, and the fit
        /// buttons replace it with a ratio.
        /// </summary>
        private double _scaleValue = 1;
        /// <summary>
        /// Unscaled picture size, used as the divisor by the fit buttons; NaN until Window_Loaded
        /// or SaveMapImage fills it.
        /// </summary>
        private double _origImgWidth = double.NaN;
        private double _origImgHeight = double.NaN;
        /// <summary>
        /// Unscaled copy of the picture that every zoom step starts from: each step resizes this
        /// copy by the absolute _scaleValue rather than resizing the previous result.
        /// </summary>
        private BitmapImage _origBitmap = null;
        /// <summary>
        /// One ZoomBox per placed device, kept in step with GD_MapContent's children; delete finds
        /// tiles here by DeviceUID.
        /// </summary>
        private List<ZoomBox> _deviceItem;
        /// <summary>
        /// Map passed in for editing, null in create mode; Window_Closing uses it to roll back and
        /// returns it as ResultData.
        /// </summary>
        private MapDataVM _oldMap;
        private ViewableCollection<object> _dragableDeviceColle;

        /// <summary>
        /// A null vm selects create mode. The first element of root must be a GroupVM, whose
        /// devices feed the drag source.
        /// </summary>
        public MapDataDialog(MapDataVM vm, ViewableCollection<object> root
            )
        {
            _vm = vm;
            _dragableDeviceColle = new ViewableCollection<object>();

            if (_vm == null)    // Create Mode
            {
                _vm = new MapDataVM();
                _vm.Name = Application.Current.FindResource("str_UntitledMap") as string;
                this.IsEditMode = false;
            }
            else                // Edit Mode
            {
                _oldMap = vm;

                // From here on, edits go to the clone, and _oldMap is only read when rolling back
                // or comparing device lists.
                _vm = vm.Clone();

                this.IsEditMode = true;
            }

            this.DataContext = _vm;
            // Routes the view model's commands to On_CommandAction, where only rename does
            // anything.
            _vm.CommandAction = On_CommandAction;
            _deviceItem = new List<ZoomBox>();

            // Location data is loaded before CMB_Location gets MapCountryList as its source at the
            // end of the constructor.
            MapControlVM.LoadLocationDataSource();

            InitializeComponent();

            this.Tag = WindowState.Normal;

            foreach (GroupTagVM childGroupTag in GlobalControl.MainViewModel.GroupTagColle)
            {
                _dragableDeviceColle.Add(childGroupTag);
                foreach (DeviceVM device in childGroupTag.ChildDeviceColle)
                {
                    // Example: a device bound to _vm gets same=true and other=false; one bound to
                    // a different map gets same=false and other=true; an unbound device gets false
                    // for both.
                    device.IsInSameMapData = device.BindingMapData == _vm;
                    device.IsInOtherMapData = (device.BindingMapData != null) && (device.BindingMapData != _vm);
                }
            }

            // Only root devices without any group tag are added, so tagged devices are listed only
            // through their tags above.
            GroupVM rootGroup = root[0] as GroupVM;
            foreach (DeviceVM device in rootGroup.DeviceColle)
            {
                if (device.GroupTagColle.Count == 0)
                {
                    device.IsInSameMapData = device.BindingMapData == _vm;
                    device.IsInOtherMapData = (device.BindingMapData != null) && (device.BindingMapData != _vm);

                    _dragableDeviceColle.Add(device);
                }
            }

            TV_DeviceSource.ItemsSource = _dragableDeviceColle;
            this.CMB_Location.ItemsSource = MapControlVM.MapCountryList;
        }

        public MapDataVM ResultData { get; set; }

        public bool IsEditMode { get; set; }

        /// <summary>
        /// Runs after the constructor; in edit mode it fills the location combos and rebuilds one
        /// tile per stored device before reading the picture size.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ScreenHelper.SetWindowPositionOffset(this, 20, 20);

            if (IsEditMode)
            {
                this.BAR_Title.TitleText = this.Title = Application.Current.FindResource("str_EditMap") as string;
                BTN_Add.Content = Application.Current.FindResource("str_Save") as string;

                // Selecting the country raises On_CMB_Location_SelectionChanged, which fills
                // CMB_State, so the state search below has items to match.
                InitMetaDataComboBox();

                // Display device
                foreach (MapDeviceModel mapDevice in _vm.DeviceColle)
                {
                    ZoomBox zm = new ZoomBox();
                    zm.SetMapDeviceModel(mapDevice);

                    zm.VerticalAlignment = VerticalAlignment.Top;
                    zm.HorizontalAlignment = HorizontalAlignment.Center;
                    zm.IsEnableWheelZoom = false;
                    // The move border is enabled only when the image has a nonzero rendered size;
                    // otherwise the tile is not stretched to the image.
                    zm.IsEnableMoveBorder = (IMG_Map.ActualWidth == 0 || IMG_Map.ActualHeight == 0) ? false : true;
                    // On_Image_SizeChanged has already run, so the box is sized to the picture here.
                    if (zm.IsEnableMoveBorder)
                    {
                        zm.Width = IMG_Map.ActualWidth;
                        zm.Height = IMG_Map.ActualHeight;
                    }
                    // The extension matches the 195 by 127 tile, so a tile can be dragged up to
                    // its own size past the image edge.
                    zm.MoveBorderExtendWidth = 195;
                    zm.MoveBorderExtendHeight = 127;

                    _deviceItem.Add(zm);
                    GridViewItem gridViewItem = new GridViewItem();
                    gridViewItem.Width = 195;
                    gridViewItem.Height = 127;
                    gridViewItem.IsMapViewItem = true;
                    // Tile buttons send power, input and mute commands through
                    // On_GridViewItem_ControlButtonClicked.
                    gridViewItem.ControlButtonClicked += On_GridViewItem_ControlButtonClicked;

                    zm.Content = gridViewItem;
                    GD_MapContent.Children.Add(zm);
                }
            }

            // 地圖底圖
            if (_vm.MapImagePath == "" || _vm.MapImagePath == null)
            {
                // With no picture, the stored map size serves as the unscaled size for the fit
                // buttons, and there is nothing to remove.
                _origImgWidth = this._vm.MapImageWidth;
                _origImgHeight = this._vm.MapImageHeight;
                BTN_RemoveImage.IsEnabled = false;
            }
            else
            {
                _origImgWidth = this._vm.MapImageSource.Width;
                _origImgHeight = this._vm.MapImageSource.Height;
                // The clone becomes the zoom base, so later resizing never alters the view model's
                // current image object.
                _origBitmap = (this._vm.MapImageSource as BitmapImage).Clone();
                BTN_RemoveImage.IsEnabled = true;
            }

            ScreenHelper.CloseLoadingDialog();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // After a save, nothing is rolled back.
            if (DialogResult == true)
            {
                return;
            }

            // Puts back the picture path the map had before the session, or an empty path for a
            // new map.
            if (_oldMap != null)
            {
                _vm.MapImagePath = _oldMap.MapImagePath;
            }
            else
            {
                _vm.MapImagePath = "";
            }

            _vm.ClearOldMapImage();

            // A snapshot is walked because DeleteDevice may change OriginaleDeviceColle during the
            // loop.
            var tmpColle = _vm.OriginaleDeviceColle.ToList();
            foreach (DeviceVM device in tmpColle)
            {
                if (IsEditMode)
                {
                    // 原本這個 device 不在 地圖內體  , 但在地圖編輯的過程中加入

                    int oldIndex = _oldMap.OriginaleDeviceColle.IndexOf(device);

                    // A negative index means the device was dropped during this session, so only
                    // its binding is cleared; devices that were on the map before keep theirs.
                    if (oldIndex < 0)
                    {
                        device.BindingMapData = null;
                    }
                }
                else
                {
                    _vm.DeleteDevice(device);
                }
                device.IsInSameMapData = false;
            }

            // After the loop, every device of the original map is bound back to _oldMap, undoing
            // rebinding to the working copy.
            if (IsEditMode)
            {
                foreach (DeviceVM device in _oldMap.OriginaleDeviceColle)
                {
                    device.BindingMapData = _oldMap;
                }
            }

            // In create mode this returns null, so the caller gets no map.
            ResultData = _oldMap;
        }

        private void On_BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, so Window_Closing performs the rollback.
            this.DialogResult = false;
        }

        private void On_BTN_Add_Click(object sender, RoutedEventArgs e)
        {
            // The picture is written to MapImagePath before DialogResult is set, and setting it to
            // true makes Window_Closing return at once.
            _vm.ClearOldMapImage();

            ImageConverter.BitmapImageToFile(_vm.MapImageSource as BitmapSource, _vm.MapImagePath);

            _vm.HasUnlocatedDevice = false;

            ResultData = _vm;
            this.DialogResult = true;
        }

        private void On_MonitorGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            DataGridHelper.SwitchSorting(sender, e);
        }

        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            // True checks every device and false clears them. Null, the indeterminate state, also
            // clears them and then forces the box to unchecked, so the header never stays
            // indeterminate after a click.
            switch (chk.IsChecked)
            {
                case true:
                    _vm.OriginaleDeviceColle.ToList().ForEach(p => p.IsChecked_MapCtrl = true);
                    chk.IsChecked = true;
                    break;
                case false:
                    _vm.OriginaleDeviceColle.ToList().ForEach(p => p.IsChecked_MapCtrl = false);
                    break;
                default:
                    _vm.OriginaleDeviceColle.ToList().ForEach(p => p.IsChecked_MapCtrl = false);
                    chk.IsChecked = false;
                    break;
            }
        }

        /// <summary>
        /// Syncs the header box and the Delete button with the row checks. Example: 2 of 5 checked
        /// gives null (indeterminate) and Delete enabled; 0 of 5 gives false and Delete disabled; 5
        /// of 5 gives true. If the header or its box is not in the visual tree yet, nothing is
        /// updated, the Delete button included.
        /// </summary>
        private void updatcheckAll()
        {
            var header = LayoutTreeHelper.GetVisualChild2<DataGridColumnHeadersPresenter>(DG_DeviceList, v => v.Name == "PART_ColumnHeadersPresenter");

            if (header != null)
            {
                var chk_selectAll = LayoutTreeHelper.GetVisualChild2<CheckBox>(header, v => v.Name == "chkSelectAll");

                if (chk_selectAll != null)
                {
                    int checkedCount = _vm.OriginaleDeviceColle.ToList().FindAll(p => p.IsChecked_MapCtrl).Count();
                    int dataCount = _vm.OriginaleDeviceColle.ToList().Count();

                    if (checkedCount == 0 || dataCount == 0)
                    {
                        chk_selectAll.IsChecked = false;
                    }
                    else if (checkedCount == dataCount)
                    {
                        chk_selectAll.IsChecked = true;
                    }
                    else
                    {
                        chk_selectAll.IsChecked = null;
                    }

                    if (checkedCount > 0)
                    {
                        BTN_Delete.IsEnabled = true;
                    }
                    else
                    {
                        BTN_Delete.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the row's DeviceVM in step with its check box, then refreshes the header state.
        /// </summary>
        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            if (chk == null)
                return;

            var item = chk.DataContext as DeviceVM;
            if (item != null)
                item.IsChecked_MapCtrl = true;

            updatcheckAll();
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            if (chk == null)
                return;

            var item = chk.DataContext as DeviceVM;
            if (item != null)
                item.IsChecked_MapCtrl = false;
            updatcheckAll();
        }

        private void On_BTN_AddImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofDialog = new OpenFileDialog();
            ofDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            // Offers only jpg, jpeg, jpe, bmp, png and tiff files.
            ofDialog.Filter = "Image files (*.jpg, *.jpeg, *.bmp, *.png, *.tiff) | *.jpg; *.jpeg; *.jpe; *.bmp; *.png; *.tiff";
            if (ofDialog.ShowDialog() == true)
            {
                // If the copy fails, SaveMapImage shows an error, but the lines below still enable
                // Remove and reset the scale.
                this.SaveMapImage(ofDialog.FileName);

                BTN_RemoveImage.IsEnabled = true;
                _vm.IsMapContentEmpty = false;
                // The new picture is at its unscaled size, so zoom starts again from 1.
                _scaleValue = 1;
            }
        }

        private void On_BTN_RemoveImage_Click(object sender, RoutedEventArgs e)
        {
            // Only the path and the flags change; _origBitmap and the unscaled size keep the last
            // picture.
            _vm.MapImagePath = "";
            BTN_RemoveImage.IsEnabled = false;
            _vm.IsMapContentEmpty = true;
        }

        private void On_MapBorder_Drop(object sender, DragEventArgs e)
        {
            // The drag source stores the dragged item under the "DataContext" key; anything else
            // is ignored.
            object dropData = e.Data.GetData("DataContext");
            if (dropData == null)
            {
                return;
            }

            List<DeviceVM> toAddColle = new List<DeviceVM>();
            // A group tag expands to all its child devices; any other payload is treated as a
            // single DeviceVM.
            if (dropData.GetType() == typeof(GroupTagVM))
            {
                GroupTagVM gp = dropData as GroupTagVM;
                foreach (DeviceVM device in gp.ChildDeviceColle)
                {
                    toAddColle.Add(device);
                }
            }
            else
            {
                DeviceVM dvc = dropData as DeviceVM;
                toAddColle.Add(dvc);
            }
            // Drops devices already on this map, then devices bound to any map, so a device is
            // never placed twice or on two maps.
            toAddColle = toAddColle.Except(_vm.OriginaleDeviceColle.ToList()).ToList();
            toAddColle.RemoveAll(x => x.BindingMapData != null);

            var mouseOffset = e.GetPosition(IMG_Map);
            int gap = 0;
            foreach (DeviceVM device in toAddColle)
            {
                MapDeviceModel mapDevice = new MapDeviceModel();
                // The IP address is the tile key; On_BTN_Delete_Click finds the tile by comparing
                // DeviceUID with IpAddress.
                mapDevice.DeviceUID = device.IpAddress;
                // The image's current rendered size is stored with the position, in IMG_Map's
                // coordinates.
                mapDevice.MapHeight = IMG_Map.ActualHeight;
                mapDevice.MapWidth = IMG_Map.ActualWidth;
                // Devices are spread to the right of the drop point by 30 pixels each, all at the
                // same height. Example: a drop at (100, 50) with three devices places them at x =
                // 100, 130 and 160, all with y = 50.
                mapDevice.PositionX = mouseOffset.X + (gap * 30);
                gap++;
                mapDevice.PositionY = mouseOffset.Y;
                mapDevice.OriginalDevice = device;
                device.IsInSameMapData = true;
                _vm.AddDevice(mapDevice);

                ZoomBox zm = new ZoomBox();
                zm.SetMapDeviceModel(mapDevice);

                zm.VerticalAlignment = VerticalAlignment.Top;
                zm.HorizontalAlignment = HorizontalAlignment.Center;
                zm.IsEnableWheelZoom = false;
                zm.IsEnableMoveBorder = (IMG_Map.ActualWidth == 0 || IMG_Map.ActualHeight == 0) ? false : true;
                if (zm.IsEnableMoveBorder)
                {
                    zm.Width = IMG_Map.ActualWidth;
                    zm.Height = IMG_Map.ActualHeight;
                }
                zm.MoveBorderExtendWidth = 195;
                zm.MoveBorderExtendHeight = 127;

                _deviceItem.Add(zm);
                GridViewItem gridViewItem = new GridViewItem();
                gridViewItem.Width = 195;
                gridViewItem.Height = 127;
                gridViewItem.IsMapViewItem = true;
                gridViewItem.ControlButtonClicked += On_GridViewItem_ControlButtonClicked;

                zm.Content = gridViewItem;
                GD_MapContent.Children.Add(zm);

            }
        }

        /// <summary>
        /// Removes each checked device's tile from both _deviceItem and GD_MapContent, clears its
        /// flag, and deletes its model from the map; then the header and the Delete button are
        /// refreshed.
        /// </summary>
        private void On_BTN_Delete_Click(object sender, RoutedEventArgs e)
        {
            foreach (DeviceVM device in this.GetCheckedDeviceList())
            {
                var deviceItem = this._deviceItem.FirstOrDefault(x => x.DeviceUID == device.IpAddress);

                this._deviceItem.Remove(deviceItem);
                this.GD_MapContent.Children.Remove(deviceItem);

                device.IsInSameMapData = false;

                _vm.DeleteDevice(deviceItem.GetMapDeviceModel());
            }

            updatcheckAll();
        }

        /// <summary>
        /// Every ZoomBox covers the whole image, and SetMapSize scales the devices' places with it.
        /// Each tile is then drawn again at its scaled place.
        /// </summary>
        private void On_Image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs on every layout size change of the image, including after zoom and fit.
            _vm.SetMapSize(IMG_Map.ActualWidth, IMG_Map.ActualHeight);

            foreach (ZoomBox item in this._deviceItem)
            {
                item.Width = IMG_Map.ActualWidth;
                item.Height = IMG_Map.ActualHeight;
                item.SetMapDeviceModel(item.GetMapDeviceModel());
            }
        }

        private void On_CMB_Location_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The state list and selection are cleared before refilling, so a state from the
            // previous country cannot stay selected.
            _vm.SelectedCountry = this.CMB_Location.SelectedItem as Country;
            CMB_State.ItemsSource = null;
            CMB_State.SelectedItem = null;
            if (_vm.SelectedCountry != null)
            {
                List<State> states = MapControlVM.MapStateList.FindAll(x => x.CountryCode == _vm.SelectedCountry.countrycode);
                this.CMB_State.ItemsSource = states;
                // A country with no states disables the state box; with no country selected, the
                // box keeps its last enabled state and an empty list.
                if (states.Count == 0)
                {
                    CMB_State.IsEnabled = false;
                }
                else
                {
                    CMB_State.IsEnabled = true;
                }
            }
        }

        private void On_CMB_State_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this._vm.SelectedState = this.CMB_State.SelectedItem as State;
        }

        /// <summary>
        /// Only CmdRename does anything; the other keys are accepted, and every key returns true.
        /// </summary>
        private bool On_CommandAction(string cmdKey, MapDataVM sender)
        {
            switch (cmdKey)
            {
                case "CmdAddMapImage":
                    break;
                case "CmdRemoveMapImage":
                    break;
                case "CmdRename":
                    this.ShowRenameDialog();
                    break;
            }
            return true;
        }

        private void On_MapImageZoomOut_Click(object sender, RoutedEventArgs e)
        {
            // Each click moves the absolute scale by 0.1 and resizes the unscaled copy. Example:
            // 1.0 becomes 1.1, a picture 110 percent of its original size.
            _scaleValue += 0.1;
            _vm.MapImageSource = ImageConverter.ResizeImage(_origBitmap, _scaleValue);
        }

        private void On_MapImageZoomIn_Click(object sender, RoutedEventArgs e)
        {
            _scaleValue -= 0.1;
            _vm.MapImageSource = ImageConverter.ResizeImage(_origBitmap, _scaleValue);
        }

        private void On_BTN_MapFitWidth_Click(object sender, RoutedEventArgs e)
        {
            // Scale that makes the picture as wide as the border. Example: an 800-pixel border and
            // a 1600-pixel image give 0.5.
            _scaleValue = BD_MapData.ActualWidth / this._origImgWidth;

            _vm.MapImageSource = ImageConverter.ResizeImage(_origBitmap, _scaleValue);
        }

        private void On_BTN_MapFitHeight_Click(object sender, RoutedEventArgs e)
        {
            // Same as fit width, but from height: a 600-pixel border and a 1200-pixel image give
            // 0.5.
            _scaleValue = BD_MapData.ActualHeight / this._origImgHeight;

            _vm.MapImageSource = ImageConverter.ResizeImage(_origBitmap, _scaleValue);
        }

        private void On_BTN_ScaleToSmall_Click(object sender, RoutedEventArgs e)
        {
            // Switches every device on this map to the small tile layout.
            foreach (DeviceVM device in _vm.OriginaleDeviceColle)
            {
                device.IsGridViewItemSmall = true;
            }
        }

        private void On_BTN_ScaleToBig_Click(object sender, RoutedEventArgs e)
        {
            foreach (DeviceVM device in _vm.OriginaleDeviceColle)
            {
                device.IsGridViewItemSmall = false;
            }
        }

        private void On_GridViewItem_ControlButtonClicked(GridViewItem sender, DeviceVM device, CommandFromEnumerator.CommandEnum cmd, string parameter)
        {
            // The main view model's send methods take collections, so the one device is wrapped in
            // a one-item collection.
            ObservableCollection<DeviceVM> tmpDevices = new ObservableCollection<DeviceVM>();
            tmpDevices.Add(device);

            // Tags the command as coming from the grid item menu of the map view.
            string sourceString = CommandFromEnumerator.GetFormatString(
                         CommandFromEnumerator.TypeEnum.Menu,
                         CommandFromEnumerator.ViewEnum.MapView,
                         CommandFromEnumerator.ClickEnum.GridItem,
                         "");

            MainVM mainVM = GlobalControl.MainViewModel;
            if (device != null)
            {
                // Commands not listed here, and a null device, send nothing.
                switch (cmd)
                {
                    case CommandFromEnumerator.CommandEnum.PowerON:
                        mainVM.SendPowerCommands(tmpDevices, StateEnum.PowerStates.On, sourceString);
                        break;
                    case CommandFromEnumerator.CommandEnum.PowerOFF:
                        mainVM.SendPowerCommands(tmpDevices, StateEnum.PowerStates.Off, sourceString);
                        break;
                    case CommandFromEnumerator.CommandEnum.InputSource:
                        // The input source parameter holds two parts separated by a comma, passed
                        // on as two arguments.
                        string[] sArray = parameter.Split(',');
                        mainVM.SendSwitchInputSourceCommands(tmpDevices, sArray[0], sArray[1], sourceString);
                        break;
                    case CommandFromEnumerator.CommandEnum.AVMuteON:
                        mainVM.SendMuteCommands(tmpDevices, StateEnum.MuteStates.AVmuteOn, sourceString);
                        break;
                    case CommandFromEnumerator.CommandEnum.AVMuteOFF:
                        mainVM.SendMuteCommands(tmpDevices, StateEnum.MuteStates.AVmuteOff, sourceString);
                        break;

                }
            };
        }

        private void ShowRenameDialog()
        {
            MapRenameDialog rename = new MapRenameDialog(_vm.Name);
            rename.Owner = this;
            rename.ShowDialog();
            // The name changes only if the rename dialog was confirmed.
            if (rename.DialogResult == true)
            {
                string newName = rename.TXTBOX_Rename.Text;
                this._vm.Name = newName;
            }
        }

        private List<DeviceVM> GetCheckedDeviceList()
        {
            List<DeviceVM> CheckedDeviceList = new List<DeviceVM>();
            var tmpDeviceColle = _vm.OriginaleDeviceColle.ToList();
            foreach (var item in tmpDeviceColle)
            {
                // A device counts only if it is both checked and enabled for checking.
                if (item.IsChecked_MapCtrl && item.IsCheckEnabled)
                {
                    CheckedDeviceList.Add(item);
                }
            }
            return CheckedDeviceList;
        }

        private void InitMetaDataComboBox()
        {
            // Items are matched by id rather than by reference, so the stored selection finds its
            // entry in the combo's list.
            foreach (Country item in this.CMB_Location.ItemsSource)
            {
                if (_vm.SelectedCountry != null && item.id == _vm.SelectedCountry.id)
                {
                    this.CMB_Location.SelectedItem = item;
                    break;
                }
            }
            // CMB_State stays null when no country was selected above, so there is no state to
            // restore.
            if (this.CMB_State.ItemsSource == null)
                return;
            foreach (State item in this.CMB_State.ItemsSource)
            {
                if (_vm.SelectedState != null && item.id == _vm.SelectedState.id)
                {
                    this.CMB_State.SelectedItem = item;
                    break;
                }
            }
        }

        private void SaveMapImage(string filename)
        {
            if (filename == "" || filename == null)
            {
                return;
            }

            // The copy gets a new GUID name in "N" form, 32 hex digits without hyphens, and keeps
            // the original extension, so importing the same file twice does not overwrite an
            // earlier copy.
            string newFileName = Guid.NewGuid().ToString("N");
            string fileExt = Path.GetExtension(filename);
            string dstPath = Path.Combine(WorkingDirectoryHelper.Instance.CurrentWorkingDirectory, "MapConfig", newFileName + fileExt);

            try
            {
                // This creates MapConfig under CurrentWorkingDirectory, the folder dstPath uses.
                Directory.CreateDirectory(Path.GetDirectoryName(dstPath));
                // Any copy error is shown in a message and leaves the path and the unscaled size
                // unchanged.
                File.Copy(filename, dstPath, true);
            }
            catch (Exception ex)
            {
                MessageDialog.Show(Application.Current.FindResource("str_ErrorUnknown") as string, ex.Message, false, null);
                return;
            }

            _vm.MapImagePath = dstPath;

            // The unscaled size and the zoom base come from whatever MapImageSource holds after
            // the path is set.
            _origImgWidth = this._vm.MapImageSource.Width;
            _origImgHeight = this._vm.MapImageSource.Height;
            _origBitmap = (this._vm.MapImageSource as BitmapImage).Clone();
        }
    }
}
