// Stand-in for the engine's SceneManager and Scene (UnityEngine.SceneManagement): one active scene; loading clears it and asks the host to build the next.
using System;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene s_active = new Scene { name = "Boot", buildIndex = 0 };
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        public static Scene GetActiveScene() { return s_active; }
        public static void LoadScene(int sceneBuildIndex) { LoadScene("Scene" + sceneBuildIndex, LoadSceneMode.Single, sceneBuildIndex); }
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(sceneName, mode, s_active.buildIndex + 1); }
        static void LoadScene(string sceneName, LoadSceneMode mode, int index)
        {
            Debug.Log("SceneManager.LoadScene " + sceneName);
            if (mode == LoadSceneMode.Single) { EngineHost.UnloadScene(); sceneUnloaded?.Invoke(s_active); }
            s_active = new Scene { name = sceneName, buildIndex = index };
            Time.LevelLoaded();
            EngineHost.SceneBuilder?.Invoke(sceneName);
            EngineHost.SendToAll("OnLevelWasLoaded", index);
            sceneLoaded?.Invoke(s_active, mode);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { LoadScene(sceneBuildIndex); return Done(); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { LoadScene(sceneName, mode); return Done(); }
        static AsyncOperation Done() { var op = new AsyncOperation(); op.Finish(); return op; }
    }
}
