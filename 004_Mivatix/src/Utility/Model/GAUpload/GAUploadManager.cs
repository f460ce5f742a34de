/*
 * Keeps one uploader child process alive for the application and exposes it so callers can write
 * to its standard input. StartProcess stops the current child and kills a leftover one whose PID
 * an earlier run saved in the current user's registry. It then launches the executable with
 * redirected input and records the new PID. If the child exits on its own, the Exited handler
 * starts it again from the stored path; StopProcess detaches that handler first, so a deliberate
 * stop stays stopped. Failures are caught and ignored without reporting.
 */
namespace Mivatix.Utility.Model.GAUpload
{
    using Microsoft.Win32;
    using System;
    using System.Diagnostics;
    using System.IO;

    public class GAUploadManager
    {
        #region const/readonly

        public const string DefaultFileName = "GAUploader.exe";

        public const string REG_Key_Base = "SOFTWARE\\Mivatix";
        public const string REG_ValueName_GA_PID = "GA_PID";

        #endregion

        #region property

        private Process _currentProcess;
        public Process CurrentProcess { get => _currentProcess; private set => _currentProcess = value; }

        private string _processPath;
        public string ProcessPath
        {
            get => _processPath;
            private set
            {
                if (_processPath != value)
                {
                    _processPath = value;
                }
            }
        }

        #endregion

        #region ctor

        public GAUploadManager() { }

        #endregion

        #region singleton

        /// <summary>
        /// The true argument makes creation thread-safe, so concurrent first calls still share one
        /// manager.
        /// </summary>
        private static Lazy<GAUploadManager> _lazy =
            new Lazy<GAUploadManager>(() => { return new GAUploadManager(); }, true);

        public static GAUploadManager Instance
        {
            get
            {
                return _lazy.Value;
            }
        }

        #endregion

        #region function

        public void StartProcess(string fullPath)
        {
            StopProcess();
            var lastProcessID = LoadLastProcessID();
            if (lastProcessID != -1)
            {
                // The PID may by now belong to an unrelated process, which is left alone.
                try
                {
                    var lastProcess = Process.GetProcessById(lastProcessID);
                    // Only a process whose name equals the executable's file name without
                    // extension is killed; for example, GAUploader for ...\GAUploader.exe.
                    if (string.Equals(lastProcess.ProcessName, Path.GetFileNameWithoutExtension(fullPath), StringComparison.OrdinalIgnoreCase))
                        lastProcess.Kill();
                }
                catch (Exception) { }
            }

            try
            {
                CurrentProcess = new Process();
                // Input redirection requires UseShellExecute to be off, and EnableRaisingEvents is
                // needed for Exited to fire.
                CurrentProcess.StartInfo.UseShellExecute = false;
                CurrentProcess.StartInfo.FileName = fullPath;
                CurrentProcess.StartInfo.RedirectStandardInput = true;
                CurrentProcess.EnableRaisingEvents = true;
                CurrentProcess.StartInfo.CreateNoWindow = true;
                CurrentProcess.Exited += On_Process_Exited;
                CurrentProcess.Start();

                // Stored only after Start succeeds; On_Process_Exited relaunches from this path.
                ProcessPath = fullPath;

                SaveLastProcessID(CurrentProcess.Id);
            }
            catch (Exception) { }
        }

        public void StopProcess()
        {
            try
            {
                if (CurrentProcess == null || CurrentProcess.HasExited)
                {
                    return;
                }

                // Detached before Kill so that the kill does not trigger the restart in
                // On_Process_Exited.
                CurrentProcess.Exited -= On_Process_Exited;
                CurrentProcess.Kill();
                CurrentProcess = null;
            }
            catch (Exception) { }
        }

        int LoadLastProcessID()
        {
            int rslt = -1;
            try
            {
                // Reads HKCU in the 64-bit view. CreateSubKey opens the key or creates it. A
                // missing GA_PID value yields the -1 default, as does any error.
                var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                var key = baseKey.CreateSubKey(REG_Key_Base);

                rslt = Convert.ToInt32(key.GetValue(REG_ValueName_GA_PID, -1));

                baseKey.Close();
                key.Close();
            }
            catch (Exception) { }
            return rslt;
        }

        void SaveLastProcessID(int pID)
        {
            try
            {
                var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                var key = baseKey.CreateSubKey(REG_Key_Base);

                // Stored as a DWORD so that LoadLastProcessID reads it back as an int on the next
                // start.
                key.SetValue(REG_ValueName_GA_PID, pID, RegistryValueKind.DWord);

                baseKey.Close();
                key.Close();
            }
            catch (Exception) { }
        }

        void On_Process_Exited(object sender, EventArgs e)
        {
            // Cleared first so that the StopProcess call inside StartProcess returns at once
            // instead of acting on the exited process.
            CurrentProcess = null;
            StartProcess(ProcessPath); // restart
        }
        #endregion
    }
}
