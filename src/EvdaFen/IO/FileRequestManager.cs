using System.IO;

namespace EvdaFen.IO
{
    /// <summary>
    /// Finds the files of the streaming assets by name: the copy in the storage's streaming assets
    /// folder (downloaded or placed there) comes before the one shipped with the application.
    /// </summary>
    public static class FileRequestManager
    {
        public static StoragePath StoragePath { get; private set; }
        public static PlatformFileUtilities PlatformFileUtilities { get; private set; }

        public static bool IsInstantiated
        {
            get { return StoragePath != null; }
        }

        public static void Instantiate(StoragePath storagePath, PlatformFileUtilities platformFileUtilities)
        {
            StoragePath = storagePath;
            PlatformFileUtilities = platformFileUtilities;
        }

        public static bool FileExists(string fileName)
        {
            return File.Exists(StoragePath.GetStreamingAssetsPath(fileName)) || PlatformFileUtilities.FileExists(fileName);
        }

        /// <summary>
        /// The full path of the file of that name.
        /// </summary>
        public static string FilePath(string fileName)
        {
            string stored = StoragePath.GetStreamingAssetsPath(fileName);
            return File.Exists(stored) ? stored : StoragePath.GetApplicationStreamingAssetsPath(fileName);
        }
    }
}
