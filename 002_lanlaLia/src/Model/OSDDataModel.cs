/*
 * Describes exported data: file, model, device, IP, alias, creator, system version and export
 * time, with the payload held as a Base64 string.
 */
using System;
using lanlaLia.Tool;

namespace lanlaLia.Model
{
	public class OSDDataModel
	{
		public string FileName { set; get; }
		public string ModelName { set; get; }
		public string DeviceName { set; get; }
		public string IP { set; get; }
		public string AliasName { set; get; }
		public string Creator { set; get; }
		public string SystemVersion { set; get; }
		public DateTime ExportTime { set; get; }
		public string Base64Data { set; get; }
    }
}
