/*
 * Defines two data-plus-version wrappers: one for announcement data and one for the
 * trial-extension dialog. The dialog data carries the show flag and the three text strings the
 * dialog displays.
 */
namespace lanlaLia.OAM
{
    public class UserAnnouncementData
    {
        /// <summary>
        /// Kept as a raw string, so any parsing is left to the caller.
        /// </summary>
        public string endDate { get; set; }
        public bool oms { get; set; }
        public bool am { get; set; }
        public bool oam { get; set; }
        public bool cc { get; set; }
        public bool cb { get; set; }
    }

    public class GetNotificationFlagOmsTrialExtensionInfo
    {
        public GetNotificationFlagOmsTrialExtensionData data { get; set; }
        public string version { get; set; }
    }

    public class GetNotificationFlagOmsTrialExtensionData
    {
        public bool showOmsTrialExtensionDialog { get; set; }
        public string descText { get; set; }
        public string disagreeOptionText { get; set; }
        public string agreeOptionText { get; set; }
    }

    public class UserAnnouncementInfo
    {
        public UserAnnouncementData data { get; set; }
        public string version { get; set; }
    }
}
