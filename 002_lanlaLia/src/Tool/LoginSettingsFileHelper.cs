/*
 * Saves and loads login settings as JSON, by default in LoginSettings.json relative to the current
 * directory. SaveData writes a .tmp file first and then swaps it in, so the target is replaced as
 * a whole. LoadData falls back to a new default model when the file is missing, empty, invalid or
 * unreadable. Errors are logged, never thrown.
 */
using Newtonsoft.Json;
using lanlaLia.Model;
using System;
using System.IO;

namespace lanlaLia.Tool
{
    public class LoginSettingsFileHelper
    {
        public const string DefaultFileName = "LoginSettings.json";

        /// <summary>
        /// Returns true only when the temp file was written and moved into place.
        /// </summary>
        public static bool SaveData(LoginSettingsModel model, string filePath = "")
        {
            if (filePath == "" || filePath == null)
            {
                filePath = DefaultFileName;
            }

            bool result = false;
            try
            {
                var modelJson = JsonConvert.SerializeObject(model);
                // A .tmp file left by an earlier failed save is overwritten by WriteAllText.
                var tempFilePath = filePath + ".tmp";

                File.WriteAllText(tempFilePath, modelJson);

                if (File.Exists(filePath))
                {
                    // File.Replace swaps the temp file over the existing one without keeping a
                    // backup. File.Move handles the case where no target exists yet, because
                    // Replace needs an existing one.
                    File.Replace(tempFilePath, filePath, null);
                }
                else
                {
                    File.Move(tempFilePath, filePath);
                }
                result = true;
            }
            catch (Exception ex)
            {
                var msg = $"[SaveData] {filePath} Error:{ex.Message}";
                LogWriteLine(msg);
            }

            return result;
        }

        public static LoginSettingsModel LoadData(string filePath = "")
        {
            if (filePath == "" || filePath == null)
            {
                filePath = DefaultFileName;
            }

            LoginSettingsModel result = new LoginSettingsModel();
            try
            {
                if (!File.Exists(filePath))
                {
                    return result;
                }

                var fileJson = File.ReadAllText(filePath);
                // Empty JSON deserializes to null and is handled below, while malformed JSON
                // throws and is handled by the catch.
                var model = JsonConvert.DeserializeObject<LoginSettingsModel>(fileJson);
                if (model == null)
                {
                    LogWriteLine($"[LoadData] {filePath} is empty or invalid, fallback to default.");
                    return result;
                }

                result = model;
            }
            catch (Exception ex)
            {
                var msg = $"[LoadData] {filePath} Error:{ex.Message}";
                LogWriteLine(msg);
            }
            return result;
        }

        private static void LogWriteLine(string msg)
        {
            string formatStr = $"<MONITOR> [{nameof(LoginSettingsFileHelper)}] {msg}";
            SingletonCmd.Instance.BroadcastMsg(formatStr);
        }
    }
}
