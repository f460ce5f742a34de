/*
 * A map: its image path and size, location metadata (building, floor, room, country, state, city
 * and a free-form MetaData dictionary) and the devices placed on it. Clone copies each device
 * placement, but the other reference members stay shared with the original.
 */
using System.Collections.Generic;

namespace lanlaLia.Model
{
    public class MapDataModel
    {
        public MapDataModel()
        {
            // MetaData is not created here and stays null until assigned, while DeviceList starts
            // empty.
            MapImagePath = "";
            DeviceList = new List<MapDeviceModel>();
        }

        public string Name { get; set; }

        //Meta data
        public Dictionary<string, string> MetaData { get; set; }

        public string MapImagePath { get; set; }
        public double MapImageWidth { get; set; }
        public double MapImageHeight { get; set; }

        //meta data
        public string Building { get; set; }
        public string Floor { get; set; }
        public string Room { get; set; }
        public Country Country { get; set; }
        public State State { get; set; }
        public string City { get; set; }


        public bool HasUnlocatedDevice { get; set; }
        public List<MapDeviceModel> DeviceList { get; set; }


        /// <summary>
        /// MetaData, Country and State are copied as references and stay shared with the original.
        /// Each MapDeviceModel is cloned through its own Clone, so moving a device on the copy does
        /// not move it on the original.
        /// </summary>
        public MapDataModel Clone()
        {
            MapDataModel model = this.MemberwiseClone() as MapDataModel;
            model.DeviceList = new List<MapDeviceModel>();

            foreach (var item in this.DeviceList)
            {
                model.DeviceList.Add(item.Clone());
            }

            return model;
        }
    }

    
}
