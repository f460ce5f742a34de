/*
 * Payload for broadcasting a single image, serialized by Newtonsoft. It holds account fields,
 * folder, image file name, position, display time and an override flag, all as strings, and
 * isOverride is written under the key "override".
 */
using Newtonsoft.Json;

namespace lanlaLia.Model
{
    public class BroadcastImageModel
    {

        public string acct { get; set; }

        public string password { get; set; }

        public string companyId { get; set; }

        public string userId { get; set; }

        public string folder { get; set; }

        public string imageFileName { get; set; }

        public string imagePosition { get; set; }

        public string displayTime { get; set; }

        [JsonProperty("override")]
        public string isOverride { get; set; }

    }
}
