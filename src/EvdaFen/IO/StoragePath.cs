using System.IO;

namespace EvdaFen.IO
{
    /// <summary>
    /// The folders the game writes to and reads from. The secure document folder is the engine's
    /// persistent data folder; streaming assets, temp and cache folders sit inside it. A platform
    /// may override where each folder is.
    /// </summary>
    public class StoragePath
    {
        const string StreamingAssets = "StreamingAssets";
        const string Cache = "Caches";
        const string Temp = "Temp";

        public static StoragePath Instance { get; private set; }

        public StoragePath(ApplicationDetails applicationDetails = null)
        {
            ApplicationDetails = applicationDetails;
        }

        /// <summary>
        /// The details of the application whose folders these are (may be null).
        /// </summary>
        protected ApplicationDetails ApplicationDetails { get; private set; }

        /// <summary>
        /// Makes the single instance and creates its folders. IsSecureDocumentPathMissingAtStart
        /// tells whether the secure document folder had to be created.
        /// </summary>
        public static StoragePath Instantiate(ApplicationDetails applicationDetails = null)
        {
            var storagePath = UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android
                ? new AndroidStoragePath(applicationDetails) : new StoragePath(applicationDetails);
            storagePath.IsSecureDocumentPathMissingAtStart = !Directory.Exists(storagePath.SecureDocumentPath);
            storagePath.SetupFolders();
            Instance = storagePath;
            return storagePath;
        }

        public static string PathCombine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public bool IsSecureDocumentPathMissingAtStart { get; protected set; }

        public virtual string SecureDocumentPath
        {
            get { return UnityEngine.Application.persistentDataPath; }
        }

        public virtual string UserDocumentPath
        {
            get { return SecureDocumentPath; }
        }

        public virtual string StreamingAssetsPath
        {
            get { return Path.Combine(SecureDocumentPath, StreamingAssets); }
        }

        public virtual string TemporaryPath
        {
            get { return Path.Combine(SecureDocumentPath, Temp); }
        }

        public virtual string CachePath
        {
            get { return Path.Combine(SecureDocumentPath, Cache); }
        }

        /// <summary>
        /// The folder that holds the application's Assets folder (the engine's data path), so
        /// that GetApplicationPath("Assets", ...) names a file under the data path.
        /// </summary>
        protected virtual string ApplicationPath
        {
            get { return Path.GetDirectoryName(UnityEngine.Application.dataPath); }
        }

        /// <summary>
        /// The streaming assets shipped with the application, read only.
        /// </summary>
        public virtual string ApplicationStreamingAssetsPath
        {
            get { return UnityEngine.Application.streamingAssetsPath; }
        }

        public virtual void SetupFolders()
        {
            CreateFolders(new string[] {
                SecureDocumentPath,
                UserDocumentPath,
                StreamingAssetsPath,
                TemporaryPath,
                CachePath
            });
        }

        protected void CreateFolders(string[] folders)
        {
            foreach (var folder in folders)
                Directory.CreateDirectory(folder);
        }

        public string GetSecureDocumentPath() { return SecureDocumentPath; }
        public string GetSecureDocumentPath(string fileName) { return Path.Combine(SecureDocumentPath, fileName); }
        public string GetStreamingAssetsPath(string fileName) { return Path.Combine(StreamingAssetsPath, fileName); }
        public string GetTemporaryPath(string fileName) { return Path.Combine(TemporaryPath, fileName); }
        public string GetStreamingAssetsPath(params string[] names) { return Path.Combine(StreamingAssetsPath, Path.Combine(names)); }
        public string GetTemporaryPath(params string[] names) { return Path.Combine(TemporaryPath, Path.Combine(names)); }
        public string GetCachePath(string fileName) { return Path.Combine(CachePath, fileName); }
        public string GetApplicationPath(string fileName) { return Path.Combine(ApplicationPath, fileName); }
        public string GetApplicationPath(params string[] names) { return Path.Combine(ApplicationPath, Path.Combine(names)); }
        public string GetApplicationStreamingAssetsPath(string fileName) { return Path.Combine(ApplicationStreamingAssetsPath, fileName); }
    }
}
