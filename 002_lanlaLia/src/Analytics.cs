/*
 * Sends analytics events to a separate uploader process. StartUploader launches it from the
 * Analytics folder under the app directory, and StopUploader ends it. WriteEvent serializes each
 * event to one JSON line on a background task and writes it to that process's standard input.
 * Events written while no process is running are dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using lanlaLia.Model;
using lanlaLia.Tool;
using Newtonsoft.Json;
using System.Globalization;
using lanlaLia.Properties;

namespace lanlaLia
{
	public static class Analytics
	{
		public const string UploaderGAFileName = "GAUploader.exe";
		public const string AnalyticsFolerName = "Analytics";
		internal static void TrackEvent(string v, Dictionary<string, string> dictionary)
		{
		}

		public static void StartUploader()
		{
			var processPath = Path.Combine(App.ExecuteDirectory, AnalyticsFolerName, UploaderGAFileName);
			GAUploadManager.Instance.StartProcess(processPath);
		}

		public static void StopUploader()
		{
			GAUploadManager.Instance.StopProcess();
		}

		private static object _lockWriteEventObj = new object();

		public static void WriteEvent(AnalyticsEvents ev, Dictionary<string, string> parameters = null)
		{
			// The culture is read on the calling thread before the task starts, so the event
			// carries the language in effect at call time.
			CultureInfo culture = Settings.Default.DefaultCulture;
			String langName = culture?.Name;

			_ = System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				try
				{
					var e = new AnalyticsEventModel();
					e.lang_name = langName;
					// Whole seconds since 1970-01-01 UTC, with the fraction cut off by the cast.
					e.timestamp_utc = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
					e.name = ev.ToString();
					e.ev_param = parameters;
					var data = JsonConvert.SerializeObject(e);
					// Only one task at a time writes to the shared standard input, so JSON lines
					// from concurrent events cannot interleave.
					lock (_lockWriteEventObj)
					{
						if (GAUploadManager.Instance.CurrentProcess != null)
						{
							GAUploadManager.Instance.CurrentProcess.StandardInput.WriteLine(data);
						}
					}
				}
				catch (Exception)
				{
				}
			});
		}

	}
}
