using System.IO;

namespace OMSGateway.Model.Utility
{
    internal static class DirectoryUtility
    {
        /// <summary>
        /// Creates the folder and any missing parents; an existing folder is left as it is.
        /// </summary>
        internal static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
