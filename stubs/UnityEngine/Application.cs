// Stand-in for the engine's Application (UnityEngine): paths under one data folder (GAME_DATA_DIR), platform, log callbacks.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ThreadPriority { Normal = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        internal static void RaiseLog(string message, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(message, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(message, stackTrace, type);
        }

        /// <summary>The one data folder: env GAME_DATA_DIR, default ".data" under the current directory; created on first use.</summary>
        internal static string DataRoot { get { return Dir(Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Path.Combine(Directory.GetCurrentDirectory(), ".data")); } }
        static string Dir(string path) { path = Path.GetFullPath(path); Directory.CreateDirectory(path); return path; }

        public static string dataPath { get { string a = Environment.GetEnvironmentVariable("GAME_ASSETS_DIR"); return a != null ? Path.GetFullPath(a) : Dir(Path.Combine(DataRoot, "Assets")); } }
        public static string persistentDataPath { get { return Dir(Path.Combine(DataRoot, "persistent")); } }
        public static string temporaryCachePath { get { return Dir(Path.Combine(DataRoot, "cache")); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        /// <summary>
        /// Always LinuxPlayer, whatever the host; Unity reports the platform it runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>
        /// Comes from GAME_VERSION or "1.0.0"; Unity gives the version set in the player settings.
        /// </summary>
        public static string version { get { return Environment.GetEnvironmentVariable("GAME_VERSION") ?? "1.0.0"; } }
        /// <summary>
        /// Settable and fixed here; in Unity it is read-only and follows the device's network.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool HasProLicense() { return false; }
        public static int loadedLevel { get { return SceneManagement.SceneManager.GetActiveScene().buildIndex; } }

        // Quit: every active object hears OnApplicationQuit; the host sees EngineHost.QuitRequested and stops.
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            if (EngineHost.QuitRequested) return;
            EngineHost.QuitRequested = true;
            EngineHost.SendToAll("OnApplicationQuit", null);
        }
        /// <summary>
        /// Only logs; Unity opens the address in the browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
        public static void CaptureScreenshot(string filename) { Debug.Log("Application.CaptureScreenshot " + filename + " (nothing is drawn)"); }

        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
        public static AsyncOperation LoadLevelAsync(int index) { return SceneManagement.SceneManager.LoadSceneAsync(index); }
    }
}
