using System.IO;
using UnityEngine;

namespace EvdaFen.IO
{
    /// <summary>
    /// File work that differs by platform. Files shipped with the application are named by their
    /// path under the application's streaming assets; here they are plain files there. On Android
    /// they sit inside the package instead.
    /// </summary>
    public class PlatformFileUtilities
    {
        public static PlatformFileUtilities Instance { get; private set; }

        public static PlatformFileUtilities Instantiate()
        {
            Instance = Application.platform == RuntimePlatform.Android ? new AndroidPlatformFileUtilities() : new PlatformFileUtilities();
            return Instance;
        }

        public virtual bool FileExists(string path)
        {
            return File.Exists(StoragePath.Instance.GetApplicationStreamingAssetsPath(path));
        }

        public virtual string GetApplicationSourcePath()
        {
            return Application.dataPath;
        }

        public virtual long GetAvailableSpaceInBytes(string path)
        {
            return new DriveInfo(Path.GetFullPath(path)).AvailableFreeSpace;
        }

        /// <summary>
        /// Copies the shipped file src to dest. With overwrite other than 1, an existing dest is
        /// left alone and counts as success.
        /// </summary>
        public virtual bool CopyFile(string src, string dest, int overwrite)
        {
            if (File.Exists(dest) && overwrite != 1)
                return true;
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            File.Copy(StoragePath.Instance.GetApplicationStreamingAssetsPath(src), dest, true);
            return File.Exists(dest);
        }
    }
}
