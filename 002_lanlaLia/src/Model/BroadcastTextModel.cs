/*
 * Text-only broadcast payload. Text value, position, colors, display time, marquee and weight are
 * all strings, and isOverride is serialized as "override".
 */
using Newtonsoft.Json;

namespace lanlaLia.Model
{
    public class BroadcastTextModel
    {

        public string textValue { get; set; }
        public string textPosition { get; set; }
        public string textColor { get; set; }
        public string textBgColor { get; set; }
        public string displayTime { get; set; }

        [JsonProperty("override")]
        public string isOverride { get; set; }
        public string marquee { get; set; }

        public string textWeight { get; set; }

    }
}
