/*
 * Keeps an orientation both as an enum and as its description text, with each setter updating the
 * other, plus a free-form resolution string. Descriptions come from each enum member's
 * DescriptionAttribute through the GetString extension, and parsing compares them without regard
 * to case. Only OrientationString and ResolutionString reach JSON, since Orientation is ignored
 * there.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.Text;
using static lanlaLia.Model.PortraitModeStatusModel;

namespace lanlaLia.Model
{
    public static class PortraitModeEnumExtensions
    {
        public static string GetString(this PortraitModeOrientations val)
        {
            return GetDescriptionAttribute(val);
        }

        /// <summary>
        /// Uses reflection on the member's field to read its DescriptionAttribute; a member without
        /// one gives an empty string. A value with no named member makes GetField return null, and
        /// the call then throws.
        /// </summary>
        private static string GetDescriptionAttribute(Enum val)
        {
            System.ComponentModel.DescriptionAttribute[] attributes = (System.ComponentModel.DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            string rtnDescription = "";
            if (attributes.Length != 0)
            {
                rtnDescription = attributes[0].Description;
            }
            return rtnDescription;
        }
    }

    public class PortraitModeStatusModel
    {
        private string _orientationString;
        private PortraitModeOrientations _orientation;

        public PortraitModeStatusModel()
        {
            ResolutionString = "";
            Orientation = PortraitModeOrientations.NULL;
        }

        public string OrientationString
        {
            get { return _orientationString; }
            set
            {
                // A new text is stored and then parsed. If that changes Orientation, its setter
                // writes back the member's exact description, replacing differently cased text,
                // and the repeated call stops at the equality checks. Text that matches no
                // description yields NULL, and a null value throws in ParseOrientation.
                if (_orientationString != value)
                {
                    _orientationString = value;
                    Orientation = ParseOrientation(value);
                }
            }
        }

        public string ResolutionString { get; set; }

        /// <summary>
        /// Not export via Json.<br/>
        /// * If setting orientation, OrientationString will also be update.
        /// </summary>
        [JsonIgnore]
        public PortraitModeOrientations Orientation
        {
            get { return _orientation; }
            set
            {
                if (_orientation != value)
                {
                    _orientation = value;
                    OrientationString = _orientation.GetString();
                }
            }
        }

        public override string ToString()
        {
            string outStr = $"{OrientationString}, {ResolutionString}";
            return outStr;
        }

        /// <summary>
        /// Compares lowercase forms, so the first member in Enum.GetValues order whose description
        /// equals the text, ignoring case, is returned. A member without a description matches only
        /// empty text.
        /// </summary>
        private PortraitModeOrientations ParseOrientation(string orientationString)
        {
            var resultOP = PortraitModeOrientations.NULL;
            foreach (PortraitModeOrientations op in Enum.GetValues(typeof(PortraitModeOrientations)))
            {
                if(orientationString.ToLower()==op.GetString().ToLower())
                {
                    resultOP = op;
                    break;
                }
            }
            return resultOP;
        }
    }
}
