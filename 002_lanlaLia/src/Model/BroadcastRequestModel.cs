/*
 * Builds a JSON-RPC broadcast request on top of JsonRpcRequestModel. Four payload properties
 * (Text, Image, TextImage, File) hold the content, and MethodEnum lists the matching method names.
 * The static helpers turn enums and booleans into the short strings that the payload models keep
 * in their string fields, such as "top", "xl" or "1". The constructor resets the inherited
 * parameters dictionary.
 */
using lanlaLia.Interface;
using System;
using System.Collections.Generic;

namespace lanlaLia.Model
{
    public class BroadcastRequestModel : JsonRpcRequestModel
    {
        public enum FontSizeEnum
        {
            XS = 0,
            Small = 1,
            Medium = 2,
            Large = 3,
            XL = 4
        }

        public enum PositionEnum
        {
            Top = 0,
            Center = 1,
            Bottom = 2
        }

        public enum MediaPositionEnum
        {
            Center = 0,
            LeftTop = 1,
            LeftBottom = 2,
            RightTop = 3,
            RightBottom = 4
        }

        public enum MethodEnum
        {
            BroadcastTextImage = 0,
            BroadcastImage = 1,
            BroadcastFile = 2,
            BroadcastText = 3,
        }

        public BroadcastTextModel Text { get; set; }
        public BroadcastImageModel Image { get; set; }
        public BroadcastTextImageModel TextImage { get; set; }
        public BroadcastFileModel File { get; set; }

        /// <summary>
        /// Returns the member name unchanged, so BroadcastFile gives "BroadcastFile". A value with
        /// no named member gives its digits instead.
        /// </summary>
        public static string GetMethodString(MethodEnum method)
        {
            return method.ToString();
        }

        /// <summary>
        /// Maps each of the three positions to a lowercase word. Any other value falls to default
        /// and returns an empty string.
        /// </summary>
        public static string GetPositionString(PositionEnum pos)
        {
            string posStr = "";
            switch(pos)
            {
                case PositionEnum.Top:
                    posStr = "top";
                    break;
                case PositionEnum.Center:
                    posStr = "center";
                    break;
                case PositionEnum.Bottom:
                    posStr = "bottom";
                    break;
                default:
                    break;

            }
            return posStr;
        }

        /// <summary>
        /// Lowercases the member name without adding a separator, so LeftTop becomes "lefttop" and
        /// RightBottom becomes "rightbottom".
        /// </summary>
        public static string GetMediaPositionString(MediaPositionEnum pos)
        {
            string posStr = pos.ToString().ToLower();
            return posStr;
        }

        /// <summary>
        /// Unlike GetMediaPositionString, this uses a fixed table rather than the member name, so
        /// Small becomes "s", not "small". Values outside the five members return an empty string.
        /// </summary>
        public static string GetFontSizeString(FontSizeEnum size)
        {
            string sizeStr = "";
            switch(size)
            {
                case FontSizeEnum.XS:
                    sizeStr = "xs";
                    break;
                case FontSizeEnum.Small:
                    sizeStr = "s";
                    break;
                case FontSizeEnum.Medium:
                    sizeStr = "m";
                    break;
                case FontSizeEnum.Large:
                    sizeStr = "l";
                    break;
                case FontSizeEnum.XL:
                    sizeStr = "xl";
                    break;
                default:
                    break;
            }
            return sizeStr;
        }

        /// <summary>
        /// Encodes true as "1" and false as "0" for the string-typed fields of the payload models.
        /// </summary>
        public static string GetBooleanString(bool isTrue)
        {
            return isTrue ? "1" : "0";
        }

        public BroadcastRequestModel()
        {
            // The base constructor runs first, so assigning a new dictionary here discards
            // anything it put in parameters and leaves exactly the two entries below.
            parameters = new Dictionary<string, object>();
            parameters.Add("Value", "value");
            parameters.Add("Status", "status");
        }
    }
}
