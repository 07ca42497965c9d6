using System.IO;

namespace EvdaFen.IO
{
    /// <summary>
    /// Finds the game's content files by name: a file downloaded or extracted into the writable
    /// streaming assets folder wins over the one shipped with the application.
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

        /// <summary>
        /// The full path of the named file: the writable copy when there is one, else the shipped one.
        /// </summary>
        public static string FilePath(string fileName)
        {
            var storage = StoragePath ?? EvdaFen.IO.StoragePath.Instance;
            var written = storage.GetStreamingAssetsPath(fileName);
            return File.Exists(written) ? written : storage.GetApplicationStreamingAssetsPath(fileName);
        }

        public static bool FileExists(string fileName)
        {
            return File.Exists(FilePath(fileName));
        }
    }
}
