/*
 * Records one advanced broadcast sent to a device: its target, raw command and parameter, the kind
 * of content, the content itself, outcome flags, send and response times, and who created it.
 */
using System;

namespace lanlaLia.Model
{
    public class AdvBroadcastCommandHistoryModel
    {
        public AdvBroadcastCommandHistoryModel()
        {
            // Both timestamps stay at DateTime.MinValue until a send or response time is assigned,
            // and the string fields start null.
            SendTime = ResponseTime = DateTime.MinValue;
        }

        public string DeviceName { get; set; }
        public string BatchName { get; set; }
        public string IP { get; set; }
        public string RawCommand { get; set; }
        public string CommandParameter { get; set; }

        /// <summary>
        /// The content-kind flags are independent booleans and nothing here makes them exclusive.
        /// The same holds for IsSuccess, IsFail and IsTimeout.
        /// </summary>
        public bool IsStopBroadcast { get; set; }
        public bool IsTextMessage { get; set; }
        public bool IsMarquee { get; set; }
        public bool IsImageMessage { get; set; }
        public bool IsYoutubeLink { get; set; }
        public bool IsFullScreen { get; set; }
        public bool IsOriginalSize { get; set; }
        public bool IsSuccess { get; set; }
        public bool IsFail { get; set; }
        public bool IsTimeout { get; set; }

        public string TextContent { get; set; }
        public string ImageFileName { get; set; }
        public string YoutubeLinkUrl { get; set; }

        public DateTime SendTime { get; set; }
        public DateTime ResponseTime { get; set; }

        public string CreatorName { get; set; }

    }
}
