/*
 * Places one device on a map by its UID, position and zoom, along with the map width and height,
 * and keeps a runtime link to the device's view model.
 */
using lanlaLia.ViewModel;
using Newtonsoft.Json;

namespace lanlaLia.Model
{
    public class MapDeviceModel
    {

        public MapDeviceModel()
        {
            // Zoom starts at 1.0, and the size and position values start at 0.
            Zoom = 1.0;
        }

        public string DeviceUID { get; set; }

        public double MapWidth { get; set; }
        public double MapHeight { get; set; }

        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public double Zoom { get; set; }

        /// <summary>
        /// This runtime link is excluded from JSON, and Clone shares it with the original.
        /// </summary>
        [JsonIgnore]
        public DeviceVM OriginalDevice { get; set; }

        public MapDeviceModel Clone()
        {
            MapDeviceModel model = this.MemberwiseClone() as MapDeviceModel;
            return model;
        }

        public override string ToString()
        {
            return string.Format($"{DeviceUID} X={PositionX} Y={PositionY}");
        }
    }
}
