using System;
using System.Runtime.Serialization;
using lanlaLia.UIClass;

namespace lanlaLia
{
    /// <summary>
    /// One row of the error list: a device's state when an error was seen. Each *Image is "" when
    /// that error is absent. Kept in the binary save files (GroupModel.ErrorList,
    /// Error.SavedLoanV4.bin, 2.x Group.errorList) under this name; fields a file lacks stay null.
    /// </summary>
    [Serializable]
    public class ErrorProjector
    {
        [field: OptionalField] public string IpAddress { get; set; }
        [field: OptionalField] public string Name { get; set; }
        [field: OptionalField] public string GroupName { get; set; }
        [field: OptionalField] public string Memo { get; set; }
        [field: OptionalField] public DateTime CheckedTime { get; set; }
        [field: OptionalField] public string Lamp1Runtime { get; set; }
        [field: OptionalField] public string Lamp2Runtime { get; set; }
        [field: OptionalField] public string Temperature { get; set; }
        [field: OptionalField] public string InputSource { get; set; }
        [field: OptionalField] public string StatusImage { get; set; }
        [field: OptionalField] public string LampErrorImage { get; set; }
        [field: OptionalField] public string FanErrorImage { get; set; }
        [field: OptionalField] public string TempErrorImage { get; set; }

        #region "True"/"False" texts the error list shows
        [field: OptionalField] public string NetworkError { get; set; }
        [field: OptionalField] public string LampError { get; set; }
        [field: OptionalField] public string FanError { get; set; }
        [field: OptionalField] public string TemperatureError { get; set; }
        #endregion

        public string CheckedTimeText => CulturesHelper.GetLocalDateTimeFormat(CheckedTime, true, true, true, false);
    }
}
