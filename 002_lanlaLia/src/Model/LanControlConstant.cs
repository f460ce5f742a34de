/*
 * String-only tables that translate input-source codes between write-command numbers, read-command
 * numbers and display names. Also holds the order of the schedule input names. A write code
 * becomes a name in two steps: WriteInputSourceMapping gives the matching read code, then
 * ReadRS232InputSource gives the name. Reverse lookups search the values with an exact match.
 * Missing entries return "" except in FindInputSourceNameByWriteNumber.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/*
 * 
 * LanControlConstant.cs
 * 
 * Descript: Setup LanControl constant parameters and helper function
 * 
 * 
 */


namespace lanlaLia.Model
{
    /// <summary>
    /// Static helpers only. Every table is initialised once and read by the methods below.
    /// </summary>
    public static class LanControlConstant
    {

        /// <summary>
        /// Position in this array is the stored schedule order, so inserting or reordering names
        /// changes what saved order numbers mean. Index 0 is "HDMI1" and index 15 is
        /// "Home/Android".
        /// </summary>
        static string[] sch_inputsource = new string[] { "HDMI1", "HDMI2", "HDMI3", "DVI-D", "DVI-A", "VGA1", "VGA2", "BNC", "DisplayPort", 
                                                                               "S-Video", "Video", "Wireless",
                                                                               "Flash Drive", "Network Display", "USB Display", "Home/Android", "Slot in PC", 
                                                                               "HDBaseT", "3G-SDI", "HDMI Front", "USB Type C"};

        /// <summary>
        /// Keys are read-reply codes "0" to "23", and every code in that range has a name. Read
        /// code "20" is reported as "Home", or as "Android" by the _IFP variant.
        /// </summary>
        private static Dictionary<string, string> ReadRS232InputSource = new Dictionary<string, string>()
        {
            {"0"  , "No Signal" },
            {"1"  , "DVI" },
            {"2"  , "VGA-1" },
            {"3"  , "VGA-2" },
            {"4"  , "S-Video" },
            {"5"  , "Video" },
            {"6"  , "BNC"},
            {"7"  , "HDMI1" },
            {"8"  , "HDMI2" },
            {"9"  , "HDMI3" },
            {"10" , "Wireless" },
            {"11" , "Component"},
            {"12" , "Flash drive" }, 
            {"13" , "Network Display" }, 
            {"14" , "USB Display"}, 
            {"15" , "DisplayPort" }, 
            {"16" , "HDBaseT" },
            {"17" , "Multimedia"}, 
            {"18" , "3G-SDI"}, 
            {"19" , "Sport"}, 
            {"20" , "Home" },
            {"21" , "Slotin PC"},
            {"22" , "HDMI Front" },
            {"23" , "USB Type C" }
        };


        /// <summary>
        /// 舊版寫值的輸入源
        /// </summary>
        private static Dictionary<string, string> WriteRS232InputSource = new Dictionary<string, string>()
        {
            {"1"    , "HDMI1" },
            {"2"    , "DVI-D" },
            {"3"    , "DVI-A" },
            {"4"    , "BNC" },
            {"5"    , "VGA1" },
            {"6"    , "VGA2" },
            {"9"    , "S-Video" },
            {"10"   , "Video" },
            {"11"   , "Wireless" },
            {"15"   , "HDMI2" },
            {"16"   , "HDMI3" },
            {"17"   , "Flash Drive" },
            {"18"   , "Network Display" },
            {"19"   , "USB Display" },
            {"20"   , "DisplayPort" },
            {"21"   , "HDBaseT" },
            {"22"   , "3G-SDI" },
            {"24"   , "Home/Android" },
            {"25"   , "Slot in PC" },
            {"26"   , "HDMI Front" },
            {"27"   , "USB Type C" }
        };

        /// <summary>
        /// Maps each write code in WriteRS232InputSource to the read code for the same source. Both
        /// "2" (DVI-D) and "3" (DVI-A) map to read "1" (DVI), so this mapping cannot be inverted.
        /// For example, write "1" maps to read "7", which is "HDMI1".
        /// </summary>
        private static Dictionary<string, string> WriteInputSourceMapping = new Dictionary<string, string>()
        {           
            {"1"    , "7" },
            {"2"    , "1"},
            {"3"    , "1"},
            {"4"    , "6"},
            {"5"    , "2"},
            {"6"    , "3"},
            {"9"    , "4"},
            {"10"   , "5"},
            {"11"   , "10"},
            {"15"   , "8"},
            {"16"   , "9"},
            {"17"   , "12"},
            {"18"   , "13"},
            {"19"   , "14"},
            {"20"   , "15"},
            {"24"   , "20"},
            {"25"   , "21"},
            {"21"   , "16" },
            {"22"   , "18"},

            { "26"   , "22"},
            { "27"   , "23"},
        };

        /// <summary>
        /// ex:using while read current input source in write command format
        /// </summary>
        private static Dictionary<string, string> ReadNumberTable = new Dictionary<string, string>()
        {
            {"0", "No Signal"}, 

            {"1"    , "DVI" },
            {"2"    , "VGA/VGA 1"},
            {"3"    , "VGA 2"},
            {"4"    , "S-Video"},
            {"5"    , "Video"},
            {"6"    , "BNC"},
            {"7"    , "HDMI 1"},
            {"8"    , "HDMI 2"},
            {"9"    , "HDMI 3"},
            {"10"   , "Wireless"},
            {"11"   , "Component"},

            {"15"   , "DisplayPort" }, 
            {"16"   , "HDBaseT" },
            {"18"   , "3G-SDI/3G-SDI 1"},
            {"20"   , "Home" },
            {"21"   , "OPS"},

            {"22"   , "HDMI Front" },
            {"23"   , "Type-C/Type-C 1"},

            // 2.0
            {"24"   , "3G-SDI 2"},
            {"25"   , "HDMI 4" },
            {"26"   , "Type-C 2" }
        };

        /// <summary>
        /// ex:using while changing input source 
        /// </summary>
        private static Dictionary<string, string> WriteNumberTable = new Dictionary<string, string>()
        {
            {"1"    , "HDMI 1" },
            {"2"    , "DVI" },
            {"4"    , "BNC"},
            {"5"    , "VGA/VGA 1" },
            {"6"    , "VGA 2" },
            {"9"    , "S-Video" },
            {"10"   , "Video" },
            {"11"   , "Wireless" },
            {"14"   , "Component"},
            {"15"   , "HDMI 2" },
            {"16"   , "HDMI 3" },
            
            {"20"   , "DisplayPort" },
            {"21"   , "HDBaseT" },
            
            {"22"   , "3G-SDI/3G-SDI 1" },
            {"24"   , "Home" },
            {"25"   , "OPS"},
            {"26"   , "HDMI Front" },
            {"27"   , "Type-C/Type-C 1"},

            // 2.0
            { "29"   , "HDMI 4" },
            { "30"   , "Type-C 2" }
        };





        /// <summary>
        /// Returns the name for a read code, or "" when the code is not a key. For example, "15"
        /// gives "DisplayPort".
        /// </summary>
        public static string ReadRS232ISName(string numstr)
        {
            if (ReadRS232InputSource.Keys.Contains(numstr))
            {
                return ReadRS232InputSource[numstr];
            }
            //Here we should show what error happen, but as a class we don't have event handler, so return nothing.
            return "";
        }

        public static string ReadRS232ISName_IFP(string numstr)
        {
            if (ReadRS232InputSource.Keys.Contains(numstr))
            {
                string res = ReadRS232InputSource[numstr];
                // Same lookup as ReadRS232ISName, except read code "20" becomes "Android" instead
                // of "Home".
                if (numstr == "20") res = "Android";

                return res;
            }
            //Here we should show what error happen, but as a class we don't have event handler, so return nothing.
            return "";
        }
        /// <summary>
        /// Two lookups in a row. "24" maps to read "20", which gives "Home", or "Android" when
        /// isIFP is true. An unmapped write code such as "7" gives "".
        /// </summary>
        public static string Write2ReadISName(string numstr, bool isIFP)
        {
            string result = "";

            if (WriteInputSourceMapping.Keys.Contains(numstr))
            {
                string ReadNumStr = WriteInputSourceMapping[numstr];
                if (ReadRS232InputSource.Keys.Contains(ReadNumStr))
                {
                    if (isIFP) result = ReadRS232ISName_IFP(ReadNumStr);
                    else result = ReadRS232ISName(ReadNumStr);
                }
            }
            return result;
        }

        public static string FindInputSourceString(string src)
        {
            // search by input source value
            // key is write command
            string strRet = WriteRS232InputSource.ToList().Find(k => k.Value == src).Key;

            if (strRet != null) return strRet;

            //Here we should show what error happen, but as a class we don't have event handler, so return nothing.
            return "";

        }
        public static string FindReadInputSourceString(string src)
        {
            // search by input source value
            // key is read command
            string strRet = ReadRS232InputSource.ToList().Find(k => k.Value == src).Key;

            if (strRet != null) return strRet;

            //Here we should show what error happen, but as a class we don't have event handler, so return nothing.
            return "";

        }

        public static string FindInputSourceNameByWriteNumber(string num)
        {
            string result = "";
            // When the code is missing, TryGetValue sets result to null. So an unknown write code
            // returns null here, not the "" that the other lookups return.
            WriteRS232InputSource.TryGetValue(num, out result);
            return result;
        }

        /*
         * Return input source string order
         */
        public static int getSchInputStringOrder(string src)
        {
            // Returns the index of an exact match in sch_inputsource. "Wireless" gives 11. An
            // unknown name also gives 0, which cannot be told apart from "HDMI1".
            int idx = 0;

            foreach (var e in sch_inputsource)
            {
                if (e == src) return idx;

                idx++;
            }

            return 0;
        }
        /// <summary>
        /// The inverse of getSchInputStringOrder: 15 gives "Home/Android". A negative order or one
        /// of 21 or more matches no entry and gives "".
        /// </summary>
        public static string getSchInputStringByOrder(int order)
        {
            int idx = 0;

            foreach (var e in sch_inputsource)
            {
                if (idx == order) return e;

                idx++;
            }

            return "";
        }

    }
}
