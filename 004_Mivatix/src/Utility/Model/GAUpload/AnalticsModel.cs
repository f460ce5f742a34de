/*
 * Records analytics events by passing them to a separate uploader executable through its standard
 * input, one JSON object per line. Constructing AnalyticsModel starts that executable from the
 * Analytics folder under the given directory, using the shared GAUploadManager singleton. Every
 * instance therefore drives the same child process, and creating a new instance restarts it.
 * WriteEvent serializes each event off the calling thread, and StopUploader ends the child.
 */
namespace Mivatix.Utility.Model.GAUpload
{
    using Newtonsoft.Json;
    using Mivatix.Utility.Model.Utility;
    using Serilog;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class AnalyticsEventModel
    {
        public string name { get; set; }
        /// <summary>
        /// Serialized under the JSON key "params"; the other properties use their own names as
        /// keys.
        /// </summary>
        [JsonProperty("params")]
        public Dictionary<string, string> ev_param { get; set; }
        public string lang_name { get; set; }
        public long timestamp_utc { get; set; }
    }

    public class AnalyticsModel
    {
        #region const/readonly

        public const string AnalyticsFolerName = "Analytics";

        #endregion

        #region property

        private ILogger _logger { get; set; }
        /// <summary>
        /// Shared by all event tasks of this instance, so their lines reach the child's input one
        /// at a time and never interleave.
        /// </summary>
        private readonly object _lockWriteEventObj = new object();
        private string _executeDir { get; set; } = string.Empty;

        #endregion

        #region ctor

        public AnalyticsModel(ILogger logger, string executeDir)
        {
            _logger = logger;
            _executeDir = executeDir;

            string fullpath = Path.Combine(executeDir, AnalyticsFolerName, GAUploadManager.DefaultFileName);

            GAUploadManager.Instance.StartProcess(fullpath);
        }

        #endregion

        #region function
        public void StopUploader()
        {
            GAUploadManager.Instance.StopProcess();
        }

        public void WriteEvent(AnalyticsEvents ev, Dictionary<string, string> parameters, AnalyticsModelConfig config)
        {
            // Runs on a pool task, so WriteEvent returns at once and exceptions never reach the
            // caller. Events from separate calls may arrive in any order.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    // timestamp_utc is whole seconds since the Unix epoch, truncated by the cast:
                    // 90.7 seconds after it gives 90. A null config throws here and is handled by
                    // the catch below.
                    var model = new AnalyticsEventModel()
                    {
                        lang_name = config.LangName,
                        timestamp_utc = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds,
                        name = ev.ToString(),
                        ev_param = parameters
                    };

                    var jsonLine = JsonConvert.SerializeObject(model);

                    lock (_lockWriteEventObj)
                    {
                        // With no running child, the event is silently dropped.
                        if (GAUploadManager.Instance.CurrentProcess != null)
                        {
                            GAUploadManager.Instance.CurrentProcess.StandardInput.WriteLine(jsonLine);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SeriLogHelper.StaticLogError(_logger, "Analytics error", ex);
                }
            });
        }
        #endregion
    }
}
