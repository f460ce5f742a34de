/*
 * Starts, tracks, restarts and stops an external gateway executable, and sends it text commands
 * through its redirected standard input. StartProcess launches the executable hidden, passes
 * language and account arguments, and subscribes to its Exited event. If the process exits without
 * StopProcess, On_Process_Exited waits three seconds and starts it again from the saved path.
 * Command methods build a line with the command-line helper and write it only while the tracked
 * process is alive. A running copy that this instance does not track is found by process name and
 * killed before a new start.
 */
using Mivatix.Utility.Model;
using lanlaLia.Interface;
using System;
using System.Diagnostics;

namespace lanlaLia.Tool
{
    public class HybridGatewayManager
    {
        /// <summary>
        /// Also used as the process name for lookups, because process names carry no .exe
        /// extension.
        /// </summary>
        public const string DefaultExecuteFolderName = "OMSGateway";
        public const string DefaultExecuteFileName = "OMSGateway.exe";

        public HybridGatewayManager()
        {
        }

        private Process _currentProcess;
        public System.Diagnostics.Process CurrentProcess
        {
            get => _currentProcess;
            private set => _currentProcess = value;
        }

        private string _processPath;
        public string ProcessPath
        {
            get => _processPath;
            private set
            {
                if (_processPath != value) { _processPath = value; }
            }
        }

        private bool _isShowing;
        /// <summary>
        /// Recomputed on each read: true when the first process found by name has a non-empty main
        /// window title. The stored value is returned unchanged only if that check throws, so a
        /// value set by SendWindowVisibility is otherwise overwritten on the next read.
        /// </summary>
        public bool IsShowing
        {
            get
            {
                try
                {
                    var currentProcess = GetLastProcess();
                    _isShowing = string.IsNullOrEmpty(currentProcess?.MainWindowTitle) == false;
                }
                catch (Exception ex)
                {
                    LogWriteLine("GetIsShowing", ex.Message);
                }
                return _isShowing;
            }
            private set => _isShowing = value;
        }

        /// <summary>
        /// True only while a tracked process exists and has not exited; an untracked process with
        /// the same name does not count.
        /// </summary>
        public bool IsProcessAlive
        {
            get => CheckProcessExited() == false;
        }

        public void StartProcess(string fullPath)
        {
            // Only one tracked process runs at a time; a call while it is alive only logs a
            // message.
            if (IsProcessAlive)
            {
                LogWriteLine("StartProcess", "Process is already running, skip.");
                return;
            }

            // If there is a last current process, remove the exited listener and clear CurrentProcess.
            // because we are going to create a new process.
            if (CurrentProcess != null)
            {
                CurrentProcess.Exited -= On_Process_Exited;
                CurrentProcess = null;
            }

            // Clean up any orphan process which is not attached to CurrentProcess
            ClearOrphanProcess();

            try
            {
                CurrentProcess = new Process();

                // The gateway starts hidden and receives the current culture and account. If
                // reading the account throws, the catch below clears CurrentProcess.
                string cmdLine = HybridGatewayCommandLineHelper.CreateVisibilityCmdLine(false)
                        + " " + HybridGatewayCommandLineHelper.CreateChangeLanguageCmdLine(Properties.Settings.Default.DefaultCulture.Name)
                        + " " + HybridGatewayCommandLineHelper.CreateAccountIDCmdLine(AccountManager.Instance.CurrentAccount.AccountID)
                        + " " + HybridGatewayCommandLineHelper.CreateAccountEmailCmdLine(AccountManager.Instance.CurrentAccount.AccountEmail);
                CurrentProcess.StartInfo.Arguments = cmdLine;
                CurrentProcess.StartInfo.UseShellExecute = false;
                CurrentProcess.StartInfo.FileName = fullPath;
                // Standard input is redirected because SendCore writes commands to it, and
                // redirection requires UseShellExecute to be false.
                CurrentProcess.StartInfo.RedirectStandardInput = true;
                // Without this setting the Exited event would not fire.
                CurrentProcess.EnableRaisingEvents = true;
                CurrentProcess.StartInfo.CreateNoWindow = true;

                // Listen the exited event for restarting the process unexpectedly.
                CurrentProcess.Exited += On_Process_Exited;

                // Start the gateway process
                CurrentProcess.Start();
                // The path is stored only after a successful start, so a restart reuses a path
                // that worked.
                ProcessPath = fullPath;

                LogWriteLine("StartProcess", $"Started, pid:{CurrentProcess.Id}");
            }
            catch (Exception ex)
            {
                LogWriteLine("StartProcess", "Start failed, error:" + ex.Message);
                CurrentProcess = null;
            }
        }

        /// <summary>
        /// Kills one same-named process when no tracked process is alive, then waits up to one
        /// second for it to exit. Only the first match is handled, so each call removes at most one
        /// stray copy.
        /// </summary>
        public void ClearOrphanProcess()
        {
            if (IsProcessAlive)
            {
                return;
            }

            var last = GetLastProcess();

            if (last == null)
            {
                return;
            }

            try
            {
                LogWriteLine("ClearOrphanProcess", $"Kill the orphan gateway process, pid:{last.Id}");
                last.Kill();
                last.WaitForExit(1000);
            }
            catch (Exception ex)
            {
                LogWriteLine("ClearOrphanProcess", "Kill the orphan gateway process fail, " + ex.Message);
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

                // Remove the exited listener before we kill it
                CurrentProcess.Exited -= On_Process_Exited;
                CurrentProcess.Kill();

                CurrentProcess = null;
                ProcessPath = "";
            }
            catch (Exception ex)
            {
                LogWriteLine("StopProcess", ex.Message);
            }
        }

        /// <summary>
        /// IsShowing is set before sending, but its getter recomputes the value from the window
        /// title.
        /// </summary>
        public void SendWindowVisibility(bool isShow)
        {
            string cmdLine = HybridGatewayCommandLineHelper.CreateVisibilityCmdLine(isShow);
            IsShowing = isShow;
            SendCore(cmdLine);
        }

        public void SendChangeLanguage(string langName)
        {
            string cmdLine = HybridGatewayCommandLineHelper.CreateChangeLanguageCmdLine(langName);
            SendCore(cmdLine);
        }

        public void SendClose()
        {
            string cmdLine = HybridGatewayCommandLineHelper.CreateClosCmdLine();
            SendCore(cmdLine);
        }

        /// <summary>
        /// Returns the first running process with the gateway name, which need not be the tracked
        /// one, or null when none runs.
        /// </summary>
        public Process GetLastProcess()
        {
            var processes = Process.GetProcessesByName(DefaultExecuteFolderName);
            if (processes.Length == 0)
                return null;
            return processes[0];
        }

        private void SendCore(string cmdLine)
        {
            // Commands sent while no tracked process is alive are logged and dropped, not queued.
            if (CheckProcessExited())
            {
                LogWriteLine("SendCore", "Process exited, drop the command:" + cmdLine);
                return;
            }

            CurrentProcess.StandardInput.WriteLine(cmdLine);
            LogWriteLine("SendCore", "Send:" + cmdLine);
        }

        private bool CheckProcessExited()
        {
            return CurrentProcess == null || CurrentProcess.HasExited;
        }

        /// <summary>
        /// Runs on the thread that raises Exited. SpinUntil with a condition that never holds
        /// simply blocks that thread for the full 3000 ms, after which a new process starts from
        /// the saved path.
        /// </summary>
        private void On_Process_Exited(object sender, EventArgs e)
        {
            // Save the ProcessPath for restarting the process
            var lastProcessPath = ProcessPath;

            // Remove the exited listener before we restart it
            CurrentProcess.Exited -= On_Process_Exited;
            // Clearing CurrentProcess makes IsProcessAlive false, so StartProcess does not skip
            // the restart.
            CurrentProcess = null;
            LogWriteLine("On_Process_Exited", "Gateway process exited, restart it in hide mode.", CommandFromEnumerator.TypeEnum.Monitor);

            System.Threading.SpinWait.SpinUntil(() => false, 3000);
            StartProcess(lastProcessPath);
        }

        private void LogWriteLine(string method, string str, CommandFromEnumerator.TypeEnum fromType = CommandFromEnumerator.TypeEnum.Monitor)
        {
            SingletonCmd.Instance.BroadcastMsg($"[HybridGatewayManager] <{fromType}> [{method}]:{str}");
        }
    }
}
