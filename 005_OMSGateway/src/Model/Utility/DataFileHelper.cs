using Newtonsoft.Json;
using Mivatix.Utility.Model.Utility;
using Serilog;
using System.IO;

namespace OMSGateway.Model.Utility
{
    /// <summary>
    /// Save or Load specific data object in generic. And load json to specific object.
    /// </summary>
    internal class DataFileHelper
    {
        /// <summary>
        /// Used only for warnings from the save, move and try-load calls.
        /// </summary>
        private ILogger _logger { get; set; }

        internal DataFileHelper(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Fire and forget when save object to json
        /// </summary>
        /// <typeparam name="T">generic type</typeparam>
        /// <param name="filePath">full path of the json file including json name and extension</param>
        /// <param name="obj">generic object</param>
        internal void Save<T>(string filePath, T obj)
        {
            try
            {
                string json = JsonConvert.SerializeObject(obj, Formatting.Indented);
                // Overwrites any file already there; on failure the error is logged as a warning
                // and the caller is never told.
                File.WriteAllText(filePath, json);
            }
            catch (System.Exception ex)
            {
                _logger.Warning(ex, "{Exception}", ex);
            }
        }

        /// <summary>
        /// Fire and forget when move a file. eg. to another file path or name.
        /// </summary>
        internal void Move(string filePath, string newFilePath)
        {
            try
            {
                // Never overwrites: if the target already exists, or the source does not, nothing
                // happens.
                if (File.Exists(filePath) && !File.Exists(newFilePath))
                {
                    File.Move(filePath, newFilePath);
                }
            }
            catch (System.Exception ex)
            {
                _logger.Warning(ex, "{Exception}", ex);
            }
        }

        /// <summary>
        /// Strictly load json. If failed will throw
        /// </summary>
        /// <typeparam name="T">one of the object</typeparam>
        /// <param name="filePath">source file path</param>
        /// <returns></returns>
        internal T LoadJson<T>(string filePath)
        where T : class
        {
            // Throws if the file is missing or the JSON cannot be read.
            return JsonHelper.CusDeserialize<T>(File.ReadAllText(filePath));
        }

        /// <summary>
        /// The bool result returns false when missing file or other errors
        /// </summary>
        /// <typeparam name="T">the object of json file</typeparam>
        /// <param name="filePath">path of json file</param>
        /// <param name="defaultVal">value of fallback</param>
        /// <param name="res">successful result or fallback result</param>
        /// <returns></returns>
        internal bool TryLoadJson<T>(string filePath, T defaultVal, out T res)
        where T : class
        {
            try
            {
                if (File.Exists(filePath))
                {
                    string rawJson = File.ReadAllText(filePath);
                    res = JsonHelper.CusDeserialize<T>(rawJson);
                    // True even when the content deserializes to null.
                    return true;
                }
                else
                {
                    // A missing file yields the given default, while an error yields null, so
                    // callers must handle both.
                    res = defaultVal;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                _logger.Warning(ex, "{Exception}", ex);
                res = null;
                return false;
            }
        }
    }
}
