/*
 * Payload that combines a broadcast file with a text overlay, serialized by Newtonsoft. It holds
 * account identifiers, folder and file name, image and text positions, text colors, display time,
 * marquee and weight. All values are strings.
 */
using Newtonsoft.Json;

namespace lanlaLia.Model
{
    public class BroadcastTextImageModel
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

        /// <summary>
        /// Keeps the JSON key "override", which is a C# keyword, while the property itself is named
        /// isOverride.
        /// </summary>
        [JsonProperty("override")]
        public string isOverride { get; set; }

        public string marquee { get; set; }

        public string textWeight { get; set; }

    }
}
