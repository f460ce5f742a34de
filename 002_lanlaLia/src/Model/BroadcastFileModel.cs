/*
 * Payload for broadcasting a stored file with optional text, serialized by Newtonsoft. It carries
 * account and company identifiers, folder and file names, image and text placement, colors,
 * display time, marquee and text weight. Every value is a string, so positions, colors and flags
 * must be formatted before they are stored.
 */
using Newtonsoft.Json;

namespace lanlaLia.Model
{
    public class BroadcastFileModel
    {

        public string acct { get; set; }

        public string password { get; set; }

        public string companyId { get; set; }

        public string userId { get; set; }

        public string folder { get; set; }

        public string broadcastFileName { get; set; }

        public string imagePosition { get; set; }

        public string textMessage { get; set; }

        public string textPosition { get; set; }

        public string textColor { get; set; }

        public string textBgColor { get; set; }

        public string displayTime { get; set; }

        public string videoOnlyFileName { get; set; }

        public string textValue { get; set; }

        public string marquee { get; set; }

        public string textWeight { get; set; }

        /// <summary>
        /// The JSON key is "override", which is a C# keyword, so the property has another name and
        /// the attribute restores the key.
        /// </summary>
        [JsonProperty("override")]
        public string isOverride { get; set; }
            
    }
}
