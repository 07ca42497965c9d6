using System.IO;

namespace EvdaFen.IO
{
    /// <summary>
    /// Finds a content file by name: a downloaded copy in the streaming assets folder under the
    /// storage path wins over the one shipped with the application.
    /// </summary>
    public static class FileRequestManager
    {
        static StoragePath storagePath;
        static PlatformFileUtilities platformFileUtilities;

        public static bool IsInstantiated
        {
            get { return storagePath != null; }
        }

        public static void Instantiate(StoragePath storage, PlatformFileUtilities platform)
        {
            storagePath = storage;
            platformFileUtilities = platform;
        }

        public static string FilePath(string fileName)
        {
            string downloaded = storagePath.GetStreamingAssetsPath(fileName);
            return File.Exists(downloaded) ? downloaded : storagePath.GetApplicationStreamingAssetsPath(fileName);
        }

        public static bool FileExists(string fileName)
        {
            return File.Exists(storagePath.GetStreamingAssetsPath(fileName)) || platformFileUtilities.FileExists(fileName);
        }
    }
}
