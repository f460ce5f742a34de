using System;

using System.Diagnostics;
using System.IO;

using Microsoft.Win32;

namespace lanlaLia.Tool
{
    /// <summary>
    /// Keeps a single hidden helper process running, restarting it when it exits, and tracks its
    /// process id in the current user's registry.
    /// </summary>
    public class GAUploadManager
    {
        #region Singleton

        private static Lazy<GAUploadManager> _lazy =
                 new Lazy<GAUploadManager>(() => new GAUploadManager());

        public static GAUploadManager Instance { get { return _lazy.Value; } }

        #endregion Singleton

        public const string DefaultFileName = "GAUploader.exe";

        public const string REG_Key_Base = @"SOFTWARE\Mivatix";
        public const string REG_ValueName_GA_PID = "GA_PID";

        #region parameter

        Process _currentProcess;
        string _processPath;

        #endregion parameter

        public GAUploadManager()
        {

        }

        #region GetSet

        public Process CurrentProcess
        {
            get { return _currentProcess; }
            private set { _currentProcess = value; }
        }
        public string ProcessPath
        {
            get { return _processPath; }
            private set
            {
                if (_processPath != value)
                {
                    _processPath = value;
                }
            }
        }
        #endregion GetSet

        #region Method
        public void StartProcess(string fullPath)
        {
            // Kills the instance left over from an earlier run, found by its stored id and its
            // name, so a reused id of another program is left alone. If the process is gone, the
            // error is ignored.
            int lastProcessId = LoadLastProcessID();
            if (lastProcessId != -1)
            {
                try
                {
                    Process lastProcess = Process.GetProcessById(lastProcessId);
                    if (string.Equals(lastProcess.ProcessName, Path.GetFileNameWithoutExtension(fullPath), StringComparison.OrdinalIgnoreCase))
                        lastProcess.Kill();
                }
                catch (Exception)
                {

                }
            }

            try
            {
                CurrentProcess = new Process();
                // RedirectStandardInput needs UseShellExecute set to false.
                CurrentProcess.StartInfo.UseShellExecute = false;
                CurrentProcess.StartInfo.FileName = fullPath;

                CurrentProcess.StartInfo.RedirectStandardInput = true;

                CurrentProcess.EnableRaisingEvents = true;
                CurrentProcess.StartInfo.CreateNoWindow = true;
                CurrentProcess.Exited += On_Process_Exited;

                CurrentProcess.Start();
                ProcessPath = fullPath;

                SaveLastProcessID(CurrentProcess.Id);
            }
            catch (Exception)
            {

            }
           
        }
        public void StopProcess()
        {
            try
            {
                if (CurrentProcess == null || CurrentProcess.HasExited)
                {
                    return;
                }

                // Unhooks Exited before Kill so a deliberate stop does not trigger the restart in
                // On_Process_Exited.
                CurrentProcess.Exited -= On_Process_Exited;

                CurrentProcess.Kill();
                CurrentProcess = null;
            }
            catch (Exception)
            {

            }
        }

        int LoadLastProcessID()
        {
            int result = -1;
            try
            {
                RegistryKey userKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                // CreateSubKey opens the key, or creates it when it is missing. A missing value
                // reads as -1, meaning no earlier process.
                RegistryKey mivatixKey = userKey.CreateSubKey(REG_Key_Base);
                result = Convert.ToInt32(mivatixKey.GetValue(REG_ValueName_GA_PID, -1));

                userKey.Close();
                mivatixKey.Close();
            }
            catch (Exception)
            {

            }
            return result;
        }
        void SaveLastProcessID(int pID)
        {
            try
            {
                RegistryKey userKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                RegistryKey mivatixKey = userKey.CreateSubKey(REG_Key_Base);
                mivatixKey.SetValue(REG_ValueName_GA_PID, pID, RegistryValueKind.DWord);

                userKey.Close();
                mivatixKey.Close();
            }
            catch (Exception)
            {

            }
        }
        #endregion Method

        #region EventHandler
        private void On_Process_Exited(object sender, EventArgs e)
        {
            CurrentProcess = null;
            // Restarts at once using the last path, with no delay or retry limit.
            StartProcess(ProcessPath);
        }
        #endregion EventHandler


    }
}
