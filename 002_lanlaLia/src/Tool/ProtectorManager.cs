/*
 * Keeps one helper process running. StartProcess attaches to a running process named
 * DefaultProcessName, or launches the given executable. The Exited handler calls StartProcess
 * again with the stored path, so the process is relaunched whenever it ends. StopProcess removes
 * that handler before killing the process, which ends the cycle. Exceptions in StartProcess and
 * StopProcess are caught and dropped.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace lanlaLia.Tool
{
    public class ProtectorManager
    {
        public const string DefaultProcessName = "OMSProtector";
        public const string DefaultExecuteFileName = "OMSProtector.exe";

        private Process _currentProcess;
        private string _processPath;

        public ProtectorManager()
        {
        }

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
                    _processPath = value;
            }
        }

        /// <summary>
        /// When attaching to a running process, fullPath is only stored for later restarts. A newly
        /// launched process gets this application's executable name without extension as its
        /// argument, with redirected standard input and no window. ProcessPath is set only after
        /// Start succeeds, so a failed launch keeps the previous path.
        /// </summary>
        public void StartProcess(string fullPath)
        {
            //--先查是否有此程序正在執行
            var process = GetLastProcess();
            if (process != null)
            {
                try
                {
                    CurrentProcess = process;
                    CurrentProcess.EnableRaisingEvents = true;
                    CurrentProcess.Exited += On_Process_Exited;
                    ProcessPath = fullPath;
                }

                catch (Exception)
                {
                }

            }
            else
            {
                try
                {
                    CurrentProcess = new Process();
                    CurrentProcess.StartInfo.UseShellExecute = false;
                    CurrentProcess.StartInfo.FileName = fullPath;
                    CurrentProcess.StartInfo.Arguments = Path.GetFileNameWithoutExtension(App.ExecuteLocation);
                    CurrentProcess.StartInfo.RedirectStandardInput = true;
                    CurrentProcess.EnableRaisingEvents = true;
                    CurrentProcess.StartInfo.CreateNoWindow = true;
                    CurrentProcess.Exited += On_Process_Exited;
                    CurrentProcess.Start();
                    ProcessPath = fullPath;

                }
                catch (Exception)
                {
                }
            }
        }

        public void StopProcess()
        {
            try
            {
                if (CurrentProcess == null || CurrentProcess.HasExited)
                    return;

                // Removing the handler first keeps the kill from running On_Process_Exited, which
                // would otherwise start the process again right away.
                CurrentProcess.Exited -= On_Process_Exited;

                CurrentProcess.Kill();
                CurrentProcess = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the first process that Process.GetProcessesByName reports for
        /// DefaultProcessName, or null if none is running; this code does not choose among several.
        /// </summary>
        public Process GetLastProcess()
        {
            var arProcess = Process.GetProcessesByName(DefaultProcessName);
            if (arProcess.Length > 0)
                return arProcess[0];
            else
                return null;
        }

        /// <summary>
        /// Restarts through StartProcess; if another instance is already running, it is attached
        /// instead of a new one being launched.
        /// </summary>
        private void On_Process_Exited(object sender, System.EventArgs e)
        {
            CurrentProcess = null;
            StartProcess(ProcessPath);
        }
    }
}
