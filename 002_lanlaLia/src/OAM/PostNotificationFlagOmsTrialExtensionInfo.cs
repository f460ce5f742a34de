/*
 * Pairs a version string with a data object that holds a single isSuccess flag, so callers read
 * the outcome from data.isSuccess.
 */
namespace lanlaLia.OAM
{
    public class PostNotificationFlagOmsTrialExtensionInfo
    {
        public PostNotificationFlagOmsTrialExtensionData data { get; set; }
        public string version { get; set; }
    }

    public class PostNotificationFlagOmsTrialExtensionData
    {
        public bool isSuccess { get; set; }
    }
}
