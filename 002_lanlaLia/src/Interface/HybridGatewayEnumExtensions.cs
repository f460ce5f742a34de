/*
 * Turns a HybridGatewayExecCmdEnum value into the text of its Description attribute, read by
 * reflection from the enum field with the same name.
 */
using System;
using System.ComponentModel;

namespace lanlaLia.Interface
{
	public static class HybridGatewayEnumExtensions
	{
		#region 取得enum單字串

		public static string GetString(this HybridGatewayExecCmdEnum val)
		{
			var result = GetDescriptionAttribute(val);
			return result;
		}

		private static string GetDescriptionAttribute(Enum val)
		{
			DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
			// The result stays an empty string when that field has no Description attribute.
			var result = "";
			if (attributes.Length > 0)
			{
				result = attributes[0].Description;
			}
			return result;
		}

		#endregion 取得enum單字串
	}
}
