/*
 * Builds and parses command tags of the form Type_View_Click or Type_View_Click_Parameter from the
 * enums declared here. GetFormatString joins the enum names with underscores. Each Parse method
 * scans its enum's values and returns the first whose name occurs anywhere in the string, or a
 * default when none does. ParseParameter instead reads the last underscore-separated piece of a
 * "<Menu_...>" segment.
 */
using System;

namespace lanlaLia.Interface
{
	public class CommandFromEnumerator
	{
		public enum CommandEnum
		{
			Unknown = 0,
			PowerON,
			PowerOFF,
			WOL,
			InputSource,
			AVMuteON,
			AVMuteOFF,
			MuteON,
			MuteOFF,
			BroadcastSend,
			BroadcastStop,
			CustomSend,
			DeleteDevice,
			// Names the gateway commands use for the same commands.
			BlankScreen = AVMuteON,
			UnBlankscreen = AVMuteOFF,
			MuteONOFF = MuteON,
			UnMuteOnOff = MuteOFF,
			BroadcastMsg = BroadcastSend,
			ClearBroadcastMsg = BroadcastStop,
		}

		public enum ClickEnum
		{
			Unknown = 0,
			Normal = 1,
			Favorite,
			DropDownMenu,
			GridItem,
			CustomCommand,
		}

		public enum TypeEnum
		{
			Monitor,
			Menu,
			Schedule,
			HybridGateway,
			Other,
		}

		public enum ViewEnum
		{
			Unknown = 0,
			DeviceView = 1,
			Groupview,
			MapView,
			ScheduleView,
			AdvanceBroadcast,
			SmartCalibration,
			OSDClone,
            OSDLock,
            Notification,
            ViosoView,

        }

        /// <summary>
        /// Unknown is -1 and the numbering then starts at 1, so no member has the value 0.
        /// </summary>
        public enum ProtocolNumberEnum
        {
            Unknown = -1,
            Telnet = 1,
            PJLink,
            H1000rpc,
            JsonRPC,
            WOL,
            AppOperation,
        }

        /// <summary>
        /// A null or empty parameter is left out. (Monitor, DeviceView, Normal, null) gives
        /// "Monitor_DeviceView_Normal", and with "HDMI" gives "Monitor_DeviceView_Normal_HDMI".
        /// </summary>
        public static string GetFormatString(TypeEnum type, ViewEnum view, ClickEnum click, string parameter)
		{
			string formatOP = "";
			if (parameter == "" || parameter == null)
			{
				formatOP = $"{type}_{view}_{click}";
			}
			else
			{
				formatOP = $"{type}_{view}_{click}_{parameter}";
			}
			return formatOP;
		}

		/// <summary>
		/// Matching is by substring, in the order Enum.GetValues returns the values, so the first
		/// name contained in the string wins. Unknown is returned when no name occurs, and a null
		/// string throws.
		/// </summary>
		public static CommandEnum ParseCommandEnum(string strFormated)
		{
			CommandEnum outOP = CommandEnum.Unknown;
			foreach (CommandEnum item in Enum.GetValues(typeof(CommandEnum)))
			{
				if (strFormated.IndexOf(item.ToString()) >= 0)
				{
					outOP = item;
					break;
				}
			}
			return outOP;
		}

		/// <summary>
		/// Defaults to Other. "Monitor_DeviceView_Normal" yields Monitor because that name occurs
		/// in it.
		/// </summary>
		public static TypeEnum ParseTypeEnum(string strFormated)
		{
			TypeEnum outOP = TypeEnum.Other;
			foreach (TypeEnum item in Enum.GetValues(typeof(TypeEnum)))
			{
				if (strFormated.IndexOf(item.ToString()) >= 0)
				{
					outOP = item;
					break;
				}
			}
			return outOP;
		}

		public static ViewEnum ParseViewEnum(string strFormated)
		{
			ViewEnum outOP = ViewEnum.Unknown;
			foreach (ViewEnum item in Enum.GetValues(typeof(ViewEnum)))
			{
				if (strFormated.IndexOf(item.ToString()) >= 0)
				{
					outOP = item;
					break;
				}
			}
			return outOP;
		}

		public static ClickEnum ParseClickEnum(string strFormated)
		{
			ClickEnum outOP = ClickEnum.Unknown;
			foreach (ClickEnum item in Enum.GetValues(typeof(ClickEnum)))
			{
				if (strFormated.IndexOf(item.ToString()) >= 0)
				{
					outOP = item;
					break;
				}
			}
			return outOP;
		}

		/// <summary>
		/// Needs a "&lt;Menu_" marker followed later by "&gt;". "&lt;Menu_DeviceView_Normal_5&gt;"
		/// gives the inner text "Menu_DeviceView_Normal_5" and returns "5". Without the marker or
		/// the closing bracket the result is empty.
		/// </summary>
		public static string ParseParameter(string strFromated)
		{
			string outOP = "";
			string str = $"<{TypeEnum.Menu.ToString()}_";
			var idx_1 = strFromated.IndexOf(str);
			if (idx_1 == -1) return outOP;

			var idx_2 = strFromated.IndexOf(">", idx_1);
			if (idx_2 == -1 || idx_1 == -1)
			{
				return outOP;
			}

			// idx_1 + 1 skips the "<", and the length stops just before the ">".
			var paramStr = strFromated.Substring(idx_1 + 1, idx_2 - idx_1 - 1);
			var split = paramStr.Split('_');
			outOP = split[split.Length - 1];
			return outOP;
		}
    }
}
