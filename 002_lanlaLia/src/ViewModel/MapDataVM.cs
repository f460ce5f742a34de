using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.UIClass;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// One map: its image, its location data and the devices placed on it (MapDeviceModel, with
    /// OriginalDevice the DeviceVM shown there).
    /// </summary>
    public class MapDataVM : ViewModelBase
    {
        /// <summary>
        /// Size of a device tile on the map.
        /// </summary>
        public const double DeviceItemWidth = 195;
        public const double DeviceItemHeight = 127;

        private MapDataModel _model;
        private ImageSource _mapImageSource;
        private bool _isMapContentEmpty;
        private string _oldMapImagePath;
        private CommandBase _cmdRename;
        private CommandBase _cmdAddMapImage;
        private CommandBase _cmdRemoveMapImage;

        public MapDataVM() : this(new MapDataModel())
        {
        }

        public MapDataVM(MapDataModel model)
        {
            _model = model;
            if (_model.DeviceList == null)
            {
                _model.DeviceList = new List<MapDeviceModel>();
            }
            DeviceColle = new ObservableCollection<MapDeviceModel>(_model.DeviceList);
            OriginaleDeviceColle = new ObservableCollection<DeviceVM>(_model.DeviceList.Where(x => x.OriginalDevice != null).Select(x => x.OriginalDevice));
            _isMapContentEmpty = string.IsNullOrEmpty(_model.MapImagePath);
            LoadMapImage();
        }

        #region Properties
        public string Name
        {
            get { return _model.Name; }
            set { if (_model.Name != value) { _model.Name = value; RaisePropertyChanged("Name"); } }
        }

        /// <summary>
        /// Setting the path loads the image from it; the path it replaces is remembered, so
        /// ClearOldMapImage can delete that file.
        /// </summary>
        public string MapImagePath
        {
            get { return _model.MapImagePath; }
            set
            {
                if (_model.MapImagePath != value)
                {
                    if (_oldMapImagePath == null)
                    {
                        _oldMapImagePath = _model.MapImagePath;
                    }
                    _model.MapImagePath = value;
                    LoadMapImage();
                    RaisePropertyChanged("MapImagePath");
                }
            }
        }

        public ImageSource MapImageSource
        {
            get { return _mapImageSource; }
            set { _mapImageSource = value; RaisePropertyChanged("MapImageSource"); }
        }

        public double MapImageWidth
        {
            get { return _model.MapImageWidth; }
            set { _model.MapImageWidth = value; RaisePropertyChanged("MapImageWidth"); }
        }

        public double MapImageHeight
        {
            get { return _model.MapImageHeight; }
            set { _model.MapImageHeight = value; RaisePropertyChanged("MapImageHeight"); }
        }

        public bool IsMapContentEmpty
        {
            get { return _isMapContentEmpty; }
            set { if (_isMapContentEmpty != value) { _isMapContentEmpty = value; RaisePropertyChanged("IsMapContentEmpty"); } }
        }

        public bool HasUnlocatedDevice
        {
            get { return _model.HasUnlocatedDevice; }
            set { _model.HasUnlocatedDevice = value; RaisePropertyChanged("HasUnlocatedDevice"); RaisePropertyChanged("UnlocatedDeviceCount"); }
        }

        public int UnlocatedDeviceCount
        {
            get { return OriginaleDeviceColle.Count(x => x.IsUnlocatedOnMap); }
        }

        public Country SelectedCountry
        {
            get { return _model.Country; }
            set { _model.Country = value; RaisePropertyChanged("SelectedCountry"); RaisePropertyChanged("MetaDataText"); }
        }

        public State SelectedState
        {
            get { return _model.State; }
            set { _model.State = value; RaisePropertyChanged("SelectedState"); RaisePropertyChanged("MetaDataText"); }
        }

        /// <summary>
        /// The location of the map as one line: building, floor, room, city, state, country.
        /// </summary>
        public string MetaDataText
        {
            get
            {
                var parts = new[] { _model.Building, _model.Floor, _model.Room, _model.City, _model.State?.ToString(), _model.Country?.ToString() };
                return string.Join(", ", parts.Where(x => !string.IsNullOrEmpty(x)));
            }
        }

        /// <summary>
        /// The devices' places on the map.
        /// </summary>
        public ObservableCollection<MapDeviceModel> DeviceColle { get; private set; }

        /// <summary>
        /// The devices on the map.
        /// </summary>
        public ObservableCollection<DeviceVM> OriginaleDeviceColle { get; private set; }

        public CommandBase CmdRename { get { return _cmdRename ?? (_cmdRename = new CommandBase(x => CommandAction?.Invoke("CmdRename", this), null)); } }
        public CommandBase CmdAddMapImage { get { return _cmdAddMapImage ?? (_cmdAddMapImage = new CommandBase(x => CommandAction?.Invoke("CmdAddMapImage", this), null)); } }
        public CommandBase CmdRemoveMapImage { get { return _cmdRemoveMapImage ?? (_cmdRemoveMapImage = new CommandBase(x => CommandAction?.Invoke("CmdRemoveMapImage", this), null)); } }
        public Func<string, MapDataVM, bool> CommandAction { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Places a device on this map and binds the device to it.
        /// </summary>
        public void AddDevice(MapDeviceModel mapDevice)
        {
            _model.DeviceList.Add(mapDevice);
            DeviceColle.Add(mapDevice);
            if (mapDevice.OriginalDevice != null)
            {
                mapDevice.OriginalDevice.BindingMapData = this;
                if (!OriginaleDeviceColle.Contains(mapDevice.OriginalDevice))
                {
                    OriginaleDeviceColle.Add(mapDevice.OriginalDevice);
                }
            }
            RaisePropertyChanged("UnlocatedDeviceCount");
        }

        public void DeleteDevice(MapDeviceModel mapDevice)
        {
            if (mapDevice == null)
                return;
            _model.DeviceList.Remove(mapDevice);
            DeviceColle.Remove(mapDevice);
            if (mapDevice.OriginalDevice != null)
            {
                OriginaleDeviceColle.Remove(mapDevice.OriginalDevice);
                if (mapDevice.OriginalDevice.BindingMapData == this)
                {
                    mapDevice.OriginalDevice.BindingMapData = null;
                }
            }
            RaisePropertyChanged("UnlocatedDeviceCount");
        }

        public void DeleteDevice(DeviceVM device)
        {
            DeleteDevice(DeviceColle.FirstOrDefault(x => x.OriginalDevice == device || x.DeviceUID == device.IpAddress));
        }

        /// <summary>
        /// Deletes the image file this map used before its image was replaced or removed.
        /// </summary>
        public void ClearOldMapImage()
        {
            if (!string.IsNullOrEmpty(_oldMapImagePath) && _oldMapImagePath != _model.MapImagePath && File.Exists(_oldMapImagePath))
            {
                try
                {
                    File.Delete(_oldMapImagePath);
                }
                catch (IOException)
                {
                }
            }
            _oldMapImagePath = null;
        }

        /// <summary>
        /// A new display size of the map: the device positions are scaled with it.
        /// </summary>
        public void SetMapSize(double width, double height)
        {
            // A removed picture (size 0) leaves the devices' places and the stored size as they are.
            if (width <= 0 || height <= 0)
                return;
            double preWidth = MapImageWidth;
            double preHeight = MapImageHeight;
            MapImageWidth = width;
            MapImageHeight = height;
            if (preWidth <= 0 || preHeight <= 0)
                return;
            foreach (MapDeviceModel device in DeviceColle)
            {
                device.PositionX = device.PositionX * width / preWidth;
                device.PositionY = device.PositionY * height / preHeight;
                device.MapWidth = width;
                device.MapHeight = height;
            }
        }

        /// <summary>
        /// For a map without an image: the size that holds every device tile.
        /// </summary>
        public Size GetEmptyMapSize()
        {
            if (DeviceColle.Count == 0)
            {
                return new Size(Math.Max(MapImageWidth, DeviceItemWidth), Math.Max(MapImageHeight, DeviceItemHeight));
            }
            var shift = GetEmptyMapShiftPosition();
            double width = DeviceColle.Max(x => x.PositionX) + shift.Item1 + DeviceItemWidth;
            double height = DeviceColle.Max(x => x.PositionY) + shift.Item2 + DeviceItemHeight;
            return new Size(width, height);
        }

        /// <summary>
        /// For a map without an image: the shift (X, Y) that brings tiles at negative positions
        /// into view.
        /// </summary>
        public Tuple<double, double> GetEmptyMapShiftPosition()
        {
            if (DeviceColle.Count == 0)
            {
                return new Tuple<double, double>(0, 0);
            }
            double minX = DeviceColle.Min(x => x.PositionX);
            double minY = DeviceColle.Min(x => x.PositionY);
            return new Tuple<double, double>(minX < 0 ? -minX : 0, minY < 0 ? -minY : 0);
        }

        /// <summary>
        /// A copy for editing; the devices' places are copied, the devices are the same, and the
        /// picture is read again from the map's file (a BitmapImage, not a zoomed copy).
        /// </summary>
        public MapDataVM Clone()
        {
            MapDataVM vm = new MapDataVM(_model.Clone());
            return vm;
        }

        public MapDataModel GetModel()
        {
            _model.DeviceList = DeviceColle.ToList();
            return _model;
        }

        private void LoadMapImage()
        {
            if (!string.IsNullOrEmpty(_model.MapImagePath) && File.Exists(_model.MapImagePath))
            {
                MapImageSource = ImageConverter.BitmapFromPath(_model.MapImagePath);
                IsMapContentEmpty = false;
            }
            else
            {
                MapImageSource = null;
            }
        }
        #endregion
    }
}
