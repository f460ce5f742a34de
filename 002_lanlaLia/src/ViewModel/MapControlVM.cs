using lanlaLia.Common;
using lanlaLia.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// The maps (MapConfig\MapData.json), the selected one, and the country and state lists the
    /// map dialog offers.
    /// </summary>
    public class MapControlVM : ViewModelBase
    {
        public static readonly string DefaultFileName = Path.Combine("MapConfig", "MapData.json");

        private ObservableCollection<MapDataVM> _mapDataColle = new ObservableCollection<MapDataVM>();
        private MapDataVM _selectedMapData;
        private bool _isAddMapEnable = true;
        private bool _isEditMapEnable = true;
        private string _filePath = DefaultFileName;
        private CommandBase _cmdAddNewMap;
        private CommandBase _cmdApplyGroupToMap;
        private CommandBase _cmdEditMap;
        private CommandBase _cmdDelteMap;

        #region Location data
        public static List<Country> MapCountryList { get; private set; } = new List<Country>();
        public static List<State> MapStateList { get; private set; } = new List<State>();

        /// <summary>
        /// The countries come from the system's region list (GeoId, English name, ISO code); no
        /// state list is shipped, so MapStateList stays empty.
        /// </summary>
        public static void LoadLocationDataSource()
        {
            if (MapCountryList.Count > 0)
                return;
            var countries = new Dictionary<string, Country>();
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                try
                {
                    RegionInfo region = new RegionInfo(culture.Name);
                    if (!countries.ContainsKey(region.TwoLetterISORegionName))
                    {
                        countries.Add(region.TwoLetterISORegionName, new Country() { id = region.GeoId, name = region.EnglishName, countrycode = region.TwoLetterISORegionName });
                    }
                }
                catch (ArgumentException)
                {
                }
            }
            MapCountryList = countries.Values.OrderBy(x => x.name).ToList();
        }
        #endregion

        #region Properties
        public ObservableCollection<MapDataVM> MapDataColle
        {
            get { return _mapDataColle; }
            set { _mapDataColle = value; RaisePropertyChanged("MapDataColle"); }
        }

        public MapDataVM SelectedMapData
        {
            get { return _selectedMapData; }
            set { _selectedMapData = value; RaisePropertyChanged("SelectedMapData"); RaisePropertyChanged("IsEditMapEnable"); }
        }

        public bool IsAddMapEnable
        {
            get { return _isAddMapEnable; }
            set { _isAddMapEnable = value; RaisePropertyChanged("IsAddMapEnable"); }
        }

        public bool IsEditMapEnable
        {
            get { return _isEditMapEnable && SelectedMapData != null; }
            set { _isEditMapEnable = value; RaisePropertyChanged("IsEditMapEnable"); }
        }

        public CommandBase CmdAddNewMap { get { return _cmdAddNewMap ?? (_cmdAddNewMap = new CommandBase(x => CommandAction?.Invoke("CmdAddNewMap", this), null)); } }
        public CommandBase CmdApplyGroupToMap { get { return _cmdApplyGroupToMap ?? (_cmdApplyGroupToMap = new CommandBase(x => CommandAction?.Invoke("CmdApplyGroupToMap", this), null)); } }
        public CommandBase CmdEditMap { get { return _cmdEditMap ?? (_cmdEditMap = new CommandBase(x => CommandAction?.Invoke("CmdEditMap", this), null)); } }
        public CommandBase CmdDelteMap { get { return _cmdDelteMap ?? (_cmdDelteMap = new CommandBase(x => CommandAction?.Invoke("CmdDelteMap", this), null)); } }
        public Func<string, MapControlVM, bool> CommandAction { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the maps and puts each placed device back on its map by its UID (the IP
        /// address); places whose device is gone are dropped.
        /// </summary>
        public void LoadData(string filePath, List<DeviceVM> deviceList)
        {
            _filePath = filePath;
            var colle = new ObservableCollection<MapDataVM>();
            if (File.Exists(filePath))
            {
                try
                {
                    var models = JsonConvert.DeserializeObject<List<MapDataModel>>(File.ReadAllText(filePath)) ?? new List<MapDataModel>();
                    foreach (MapDataModel model in models)
                    {
                        var places = model.DeviceList ?? new List<MapDeviceModel>();
                        model.DeviceList = new List<MapDeviceModel>();
                        MapDataVM map = new MapDataVM(model);
                        foreach (MapDeviceModel place in places)
                        {
                            place.OriginalDevice = deviceList.FirstOrDefault(x => x.IpAddress == place.DeviceUID);
                            if (place.OriginalDevice != null)
                            {
                                map.AddDevice(place);
                            }
                        }
                        colle.Add(map);
                    }
                }
                catch (Exception ex)
                {
                    SingletonCmd.Instance.BroadcastMsg("<MONITOR> <MapControlVM> [LoadData]:" + ex.Message);
                }
            }
            MapDataColle = colle;
            SelectedMapData = MapDataColle.FirstOrDefault();
        }

        public void SaveData()
        {
            string folder = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            var models = MapDataColle.Select(x => x.GetModel()).ToList();
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(models, Formatting.Indented));
        }

        public void AddMap(MapDataVM map)
        {
            if (map == null)
                return;
            MapDataColle.Add(map);
        }

        /// <summary>
        /// The edited copy takes the original's place; its devices are bound to it.
        /// </summary>
        public void ReplaceMap(MapDataVM oldMap, MapDataVM newMap)
        {
            int index = MapDataColle.IndexOf(oldMap);
            if (index < 0 || newMap == null)
                return;
            foreach (DeviceVM device in oldMap.OriginaleDeviceColle.Except(newMap.OriginaleDeviceColle).ToList())
            {
                device.BindingMapData = null;
            }
            foreach (DeviceVM device in newMap.OriginaleDeviceColle)
            {
                device.BindingMapData = newMap;
            }
            MapDataColle[index] = newMap;
            SelectedMapData = newMap;
            SaveData();
        }

        public void DeleteMap(MapDataVM map)
        {
            if (map == null)
                return;
            foreach (DeviceVM device in map.OriginaleDeviceColle.ToList())
            {
                device.BindingMapData = null;
                device.IsUnlocatedOnMap = false;
            }
            map.MapImagePath = "";
            map.ClearOldMapImage();
            MapDataColle.Remove(map);
            SelectedMapData = MapDataColle.FirstOrDefault();
            SaveData();
        }

        /// <summary>
        /// The checked devices of the selected map.
        /// </summary>
        public ObservableCollection<DeviceVM> GetCheckDeviceColletion()
        {
            var colle = new ObservableCollection<DeviceVM>();
            if (SelectedMapData == null)
                return colle;
            foreach (DeviceVM device in SelectedMapData.OriginaleDeviceColle.ToList())
            {
                if (device.IsChecked_MapCtrl && device.IsCheckEnabled)
                {
                    colle.Add(device);
                }
            }
            return colle;
        }

        public void ScaleToSmallAll()
        {
            SetGridViewItemSmall(true);
        }

        public void ScaleToBigAll()
        {
            SetGridViewItemSmall(false);
        }

        private void SetGridViewItemSmall(bool isSmall)
        {
            if (SelectedMapData == null)
                return;
            foreach (DeviceVM device in SelectedMapData.OriginaleDeviceColle)
            {
                device.IsGridViewItemSmall = isSmall;
            }
        }
        #endregion
    }
}
