/*
 * Carries the language name that WriteEvent stamps on each analytics event.
 */
namespace Mivatix.Utility.Model.GAUpload
{
    public class AnalyticsModelConfig
    {
        public string LangName { get; set; }
    }
}
