using System;
using System.IO;

namespace lanlaLia.Tool
{
    /// <summary>
    /// Where the program keeps its data. The root data folder (logs, app password, browser data)
    /// is "Mivatix Management Suite Hybrid" under the user's local application data. The working
    /// directory holds the settings and device files, which are read by relative paths, so it is
    /// made the current directory; it is the root data folder unless the user picked another one,
    /// which is stored in the registry. 2.x kept its data in "Mivatix Management Suite" (copied
    /// over once), and older versions beside the program (moved over by the Move* methods).
    /// </summary>
    public class WorkingDirectoryHelper
    {
        private static readonly Lazy<WorkingDirectoryHelper> LazyInstance = new Lazy<WorkingDirectoryHelper>(() => new WorkingDirectoryHelper());

        public static WorkingDirectoryHelper Instance => LazyInstance.Value;

        public const string RootFolderName = "Mivatix Management Suite Hybrid";
        public const string LegacyRootFolderName = "Mivatix Management Suite";
        public const string REG_Name_WorkingDirectory = "WorkingDirectory";

        private WorkingDirectoryHelper()
        {
            CurrentWorkingDirectory = "";
        }

        /// <summary>
        /// The folder set by SetWorkingDirectory, "" before that.
        /// </summary>
        public string CurrentWorkingDirectory { get; private set; }

        public string LegacyRootDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), LegacyRootFolderName);

        /// <summary>
        /// The root data folder, created when missing.
        /// </summary>
        public string GetRootDataDirectory()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), RootFolderName);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The stored working directory, else the root data folder.
        /// </summary>
        public string GetWorkingDirectory()
        {
            string path = RegistryHelper.GetRegistryValue(REG_Name_WorkingDirectory);
            return string.IsNullOrWhiteSpace(path) ? GetRootDataDirectory() : path;
        }

        /// <summary>
        /// True when the folder exists, or can be created, and a file can be written in it.
        /// </summary>
        public bool CheckFolder(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                string testFile = Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(testFile, "");
                File.Delete(testFile);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes the folder the current directory and stores it for the next start.
        /// </summary>
        public bool SetWorkingDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                Directory.SetCurrentDirectory(path);
                CurrentWorkingDirectory = path;
                RegistryHelper.SetRegistryValue(REG_Name_WorkingDirectory, path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the 2.x data folder into path, file by file, keeping every file path already has.
        /// </summary>
        public void CopyLegacyData(string path)
        {
            try
            {
                if (Directory.Exists(LegacyRootDirectory))
                {
                    CopyFolder(LegacyRootDirectory, path);
                }
            }
            catch (Exception)
            {
            }
        }

        #region Move data left beside the program
        public void MoveBinFile(string fromPath, string toPath)
        {
            MoveFile(fromPath, toPath, "SavedLoanV3.bin");
            MoveFile(fromPath, toPath, "SavedLoanV4.bin");
            MoveFile(fromPath, toPath, "Error.SavedLoanV4.bin");
        }

        /// <summary>
        /// mcsSettings.xml and the other mcsSettings.* files.
        /// </summary>
        public void MoveSettingsData(string fromPath, string toPath)
        {
            if (!Directory.Exists(fromPath))
                return;
            foreach (string file in Directory.GetFiles(fromPath, "mcsSettings*"))
            {
                MoveFile(fromPath, toPath, Path.GetFileName(file));
            }
        }

        public void MoveAccountDataFile(string fromPath, string toPath)
        {
            MoveFile(fromPath, toPath, "mcsSignUp.tmp");
            MoveFile(fromPath, toPath, "AccountData.json");
        }

        public void MoveMapFolder(string fromPath, string toPath)
        {
            MoveFolder(fromPath, toPath, "map");
        }

        /// <summary>
        /// MapConfig holds MapData.json and the map images it names.
        /// </summary>
        public void MoveMapDataFile(string fromPath, string toPath)
        {
            MoveFolder(fromPath, toPath, "MapConfig");
        }

        public void MoveOSDFolder(string fromPath, string toPath)
        {
            MoveFolder(fromPath, toPath, "OSDConfig");
        }

        public void MoveSmartCalibrationFolder(string fromPath, string toPath)
        {
            MoveFolder(fromPath, toPath, "SmartConfig");
        }

        /// <summary>
        /// Moves one file unless both folders are the same or the target already has it.
        /// </summary>
        private void MoveFile(string fromPath, string toPath, string fileName)
        {
            try
            {
                string from = Path.Combine(fromPath, fileName);
                string to = Path.Combine(toPath, fileName);
                if (IsSameFolder(fromPath, toPath) || !File.Exists(from) || File.Exists(to))
                    return;
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Move(from, to);
            }
            catch (Exception)
            {
            }
        }

        private void MoveFolder(string fromPath, string toPath, string folderName)
        {
            string from = Path.Combine(fromPath, folderName);
            if (IsSameFolder(fromPath, toPath) || !Directory.Exists(from))
                return;
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                MoveFile(fromPath, toPath, file.Substring(fromPath.TrimEnd(Path.DirectorySeparatorChar).Length + 1));
            }
        }

        private static void CopyFolder(string fromPath, string toPath)
        {
            foreach (string file in Directory.GetFiles(fromPath, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(toPath, file.Substring(fromPath.TrimEnd(Path.DirectorySeparatorChar).Length + 1));
                if (File.Exists(to))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
        }

        private static bool IsSameFolder(string a, string b)
        {
            return string.Equals(Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
