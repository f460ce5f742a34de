/*
 * Flattens a DeviceVM into a row of display strings for export. Convert copies the view model's
 * ready-made text properties one to one and renames some of them: Memo becomes Note, GroupTagsText
 * becomes GroupName and Lamp1Runtime becomes LampRuntime. It also picks the fan column by device
 * kind. Every field is a string holding the text as the view model formats it, with no further
 * conversion.
 */
using lanlaLia.ViewModel;
using System;

namespace lanlaLia.Model
{
    public class DeviceExportModel
    {
        public string DeviceName { get; set; }
        public string Brand { get; set; }
        public string Status { get; set; }
        public string Protocol { get; set; }
        public string IpAddress { get; set; }
        public string SerialNumber { get; set; }
        public string SystemVersion { get; set; }
        public string MacAddress { get; set; }
        public string GroupName { get; set; }
        public string MapName { get; set; }
        public string LampRuntime { get; set; }
        public string Temperature { get; set; }
        public string TemperatureValue { get; set; }
        public string FanStatus { get; set; }
        public string MuteStatus { get; set; }
        public string InputSource { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// Expects a non-null vm, because the first property read would throw otherwise. Each call
        /// returns a new object that keeps no link back to vm.
        /// </summary>
        public static DeviceExportModel Convert(DeviceVM vm)
        {
            DeviceExportModel model = new DeviceExportModel();

            model.DeviceName = vm.Name;
            model.Brand = vm.BrandText;
            model.Status = vm.PowerStatusText;
            model.Protocol = vm.ProtocolText;
            model.IpAddress = vm.IpAddress;
            model.SerialNumber = vm.SerialNumber;
            model.SystemVersion = vm.SystemVersion;
            model.MacAddress = vm.MacAddressText;
            model.GroupName = vm.GroupTagsText;
            model.MapName = vm.MapMetaDataText;
            model.LampRuntime = vm.Lamp1Runtime;
            // Two temperature columns are filled: the status text and the raw Temperature value,
            // both taken as given.
            model.Temperature = vm.TempratureStatusText;
            model.TemperatureValue = vm.Temperature;

            // The IsIFP, IsFP and IsAIOLED checks are tested first and give "N/A". Only when none
            // is set does IsH1000 choose the speed text, and every other device gets the status
            // text. A device flagged both IsFP and IsH1000 therefore exports "N/A".
            if (vm.IsIFP || vm.IsFP || vm.IsAIOLED)
            {
                model.FanStatus = "N/A";
            }
            else if (vm.IsH1000)
            {
                model.FanStatus = vm.FanSpeedText;
            }
            else
            {
                model.FanStatus = vm.FanStatusText;
            }

            model.MuteStatus = vm.MuteStatus;
            model.InputSource = vm.InputSource;
            model.Note = vm.Memo;

            return model;
        }
    }
}
