/*
 * Translates InputSourceEnum values to and from the numeric strings used in read replies and in
 * write requests, and holds a table for old schedule names. One source has different codes in the
 * two directions: HDMI1 is "7" when read but "1" when written, so callers must use the table that
 * matches the command. Lookups by code use the dictionary directly. Lookups by enum or by
 * description text scan the table in order. OldSchMapTable is many-to-one: "DVI-D" and "DVI-A"
 * both give DVI, and three names give None, so it cannot be reversed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace lanlaLia.Model
{
    /// <summary>
    /// A static class, so GetString can be an extension method on InputSourceEnum.
    /// </summary>
    public static class InputSourceEnumerator
    {
        /// <summary>
        /// 讀取回應int
        /// null => InputSourceEnum.Unknown
        /// </summary>
        public static Dictionary<string, InputSourceEnum> ReadNumberTable = new Dictionary<string, InputSourceEnum>()
        {
            {"0"    ,InputSourceEnum.None},
            {"1"    ,InputSourceEnum.DVI },
            {"2"    ,InputSourceEnum.VGA1},
            {"3"    ,InputSourceEnum.VGA2},
            {"4"    ,InputSourceEnum.SVideo},
            {"5"    ,InputSourceEnum.Video},
            {"6"    ,InputSourceEnum.BNC},
            {"7"    ,InputSourceEnum.HDMI1},
            {"8"    ,InputSourceEnum.HDMI2},
            {"9"    ,InputSourceEnum.HDMI3},
            {"10"    ,InputSourceEnum.Wireless},
            {"11"    ,InputSourceEnum.Component},
            {"15"    ,InputSourceEnum.DisplayPort},
            {"16"    ,InputSourceEnum.HDBaseT},
            {"18"   ,InputSourceEnum.ThreeGSDI1}, // 2.0
            {"20"   ,InputSourceEnum.Home},
            {"21"   ,InputSourceEnum.OPS},
            {"22"   ,InputSourceEnum.HDMIFront},
            {"23"   ,InputSourceEnum.TypeC1},
            {"24"   ,InputSourceEnum.ThreeGSDI2}, // 2.0
            {"25"   ,InputSourceEnum.HDMI4 }, // 2.0
            {"26"   ,InputSourceEnum.TypeC2 } // 2.0
        };

        /// <summary>
        /// 寫入要求string
        /// null => InputSourceEnum.Unknown
        /// </summary>
        public static Dictionary<string, InputSourceEnum> WriteNumberTable = new Dictionary<string, InputSourceEnum>()
        {
            { "1"   , InputSourceEnum.HDMI1 },
            { "2"   , InputSourceEnum.DVI },
            { "4"   , InputSourceEnum.BNC},
            { "5"   , InputSourceEnum.VGA1 },
            { "6"   , InputSourceEnum.VGA2 },
            { "9"   , InputSourceEnum.SVideo },
            { "10"  , InputSourceEnum.Video},
            { "11"  , InputSourceEnum.Wireless },
            { "14"  , InputSourceEnum.Component},
            { "15"  , InputSourceEnum.HDMI2 },
            { "16"  , InputSourceEnum.HDMI3 },
            { "20"  , InputSourceEnum.DisplayPort},
            { "21"  , InputSourceEnum.HDBaseT},

            { "22"  , InputSourceEnum.ThreeGSDI1 }, // 2.0
            { "24"  , InputSourceEnum.Home },
            { "25"  , InputSourceEnum.OPS},
            { "26"  , InputSourceEnum.HDMIFront },
            { "27"  , InputSourceEnum.TypeC1},

            { "28"  , InputSourceEnum.ThreeGSDI2 }, // 2.0 
            { "29"  , InputSourceEnum.HDMI4 }, // 2.0
            { "30"  , InputSourceEnum.TypeC2 } // 2.0

        };



        /// <summary>
        /// schedule 舊版對應表字串
        /// </summary>
        public static Dictionary<string, InputSourceEnum> OldSchMapTable = new Dictionary<string, InputSourceEnum>()
        {
            {"HDMI1"            , InputSourceEnum.HDMI1 },
            {"HDMI2"            , InputSourceEnum.HDMI2 },
            {"HDMI3"            , InputSourceEnum.HDMI3 },
            {"DVI-D"            , InputSourceEnum.DVI },
            {"DVI-A"            , InputSourceEnum.DVI },
            {"VGA1"             , InputSourceEnum.VGA1 },
            {"VGA2"             , InputSourceEnum.VGA2 },
            {"BNC"              , InputSourceEnum.BNC},
            {"DisplayPort"      , InputSourceEnum.DisplayPort },
            {"S-Video"          , InputSourceEnum.SVideo },
            {"Video"            , InputSourceEnum.Video},
            {"Wireless"         , InputSourceEnum.Wireless },
            {"Flash Drive"      , InputSourceEnum.None},
            {"Network Display"  , InputSourceEnum.None},
            {"USB Display"      , InputSourceEnum.None},
            {"Home/Android"     , InputSourceEnum.Home },
            {"Slot in PC"       , InputSourceEnum.OPS},


            {"HDBaseT"          , InputSourceEnum.HDBaseT },
            {"3G-SDI"          , InputSourceEnum.ThreeGSDI1 },
            {"HDMI Front"       , InputSourceEnum.HDMIFront },
            {"USB Type C"       , InputSourceEnum.TypeC1}
        };

        /// <summary>
        /// Returns a new list on each call, in a fixed display order. It has 21 sources and leaves
        /// out None, so the caller may change the list without touching shared state.
        /// </summary>
        public static List<InputSourceEnum> CreateInputSourceHeaderList()
        {
            List<InputSourceEnum> resultList = new List<InputSourceEnum>();
            resultList.Add(InputSourceEnum.Home);
            resultList.Add(InputSourceEnum.OPS);
            resultList.Add(InputSourceEnum.HDMI1);
            resultList.Add(InputSourceEnum.HDMI2);
            resultList.Add(InputSourceEnum.HDMI3);
            resultList.Add(InputSourceEnum.HDMI4);
            resultList.Add(InputSourceEnum.HDMIFront);
            resultList.Add(InputSourceEnum.HDBaseT);
            resultList.Add(InputSourceEnum.TypeC1);
            resultList.Add(InputSourceEnum.TypeC2);
            resultList.Add(InputSourceEnum.DisplayPort);
            resultList.Add(InputSourceEnum.VGA1);
            resultList.Add(InputSourceEnum.VGA2);
            resultList.Add(InputSourceEnum.Video);
            resultList.Add(InputSourceEnum.SVideo);
            resultList.Add(InputSourceEnum.Component);
            resultList.Add(InputSourceEnum.BNC);
            resultList.Add(InputSourceEnum.DVI);
            resultList.Add(InputSourceEnum.ThreeGSDI1);
            resultList.Add(InputSourceEnum.ThreeGSDI2);
            resultList.Add(InputSourceEnum.Wireless);

            return resultList;


        }


        /// <summary>
        /// Scans the whole table without stopping early, so if a value appeared under two keys the
        /// last one enumerated would win. In the current table each value appears once.
        /// Int32.MinValue means no read code, for example for Unknown. HDMI2 gives 8.
        /// </summary>
        public static int ConvertReadNumber(InputSourceEnum type)
        {
            int ret = Int32.MinValue;
            foreach (var kvp in ReadNumberTable)
            {
                if (type == kvp.Value)
                {
                    ret = Convert.ToInt32(kvp.Key);
                }
            }
            return ret;
        }

        public static InputSourceEnum ConvertReadNumber(string readNumStr)
        {
            // Keys must match exactly. "7" gives HDMI1, but "07" or "12" is not a key and gives
            // Unknown.
            bool bRet = ReadNumberTable.TryGetValue(readNumStr, out InputSourceEnum result);
            if (!bRet) result = InputSourceEnum.Unknown;
            return result;
        }

        /// <summary>
        /// Works like the read version but uses write codes. Component gives 14 and HDMI4 gives 29.
        /// None has no write code, so it gives Int32.MinValue.
        /// </summary>
        public static int ConvertWriteNumber(InputSourceEnum type)
        {
            int ret = Int32.MinValue;
            foreach (var kvp in WriteNumberTable)
            {
                if (type == kvp.Value)
                {
                    ret = Convert.ToInt32(kvp.Key);
                }
            }
            return ret;
        }

        public static InputSourceEnum ConvertWriteNumber(string writeNumStr)
        {
            // Codes the write table lacks, such as "3" or "23", give Unknown rather than throwing.
            bool bRet = WriteNumberTable.TryGetValue(writeNumStr, out InputSourceEnum result);
            if (!bRet) result = InputSourceEnum.Unknown;
            return result;
        }

        /// <summary>
        /// Inpute Source Enum 轉字串
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetString(this InputSourceEnum val)
        {
            // Returns the DescriptionAttribute text of the enum member, or an empty string if the
            // member has none.
            string description = GetDescriptionAttribute(val);
            return description;
        }

        private static string GetDescriptionAttribute(Enum val)
        {
            // val.ToString() gives the member name, and GetField uses it to reach the attributes
            // declared on that member.
            var attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            var description = string.Empty;
            // Only the first Description attribute is used.
            if (attributes.Length > 0)
            {
                description = attributes[0].Description;
            }
            return description;
        }

        /// <summary>
        /// 由輸入源字串找到讀取的數字
        /// </summary>
        /// <param name="inptDesc"></param>
        /// <returns></returns>
        public static string FindReadNumber(string inptDesc)
        {
            // Matches the display text exactly, case included, against each entry's Description.
            // It returns the first matching key in enumeration order, or "" when no entry matches.
            foreach (var kvp in ReadNumberTable)
            {
                if (inptDesc == kvp.Value.GetString())
                {
                    return kvp.Key;
                }
            }
            return "";
        }


        /// <summary>
        /// Same search over the write table, so the same description gives a different code. For
        /// example, the HDMI1 description gives "1" here but "7" from FindReadNumber.
        /// </summary>
        public static string FindWriteNumber(string inptDesc)
        {
            foreach (var kvp in WriteNumberTable)
            {
                if (inptDesc == kvp.Value.GetString())
                {
                    return kvp.Key;
                }
            }
            return "";
        }


    }
}
