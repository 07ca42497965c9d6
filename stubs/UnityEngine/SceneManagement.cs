// Stand-in for the engine's SceneManager and Scene (UnityEngine.SceneManagement): one active scene; loading (at the end of the frame) clears it and asks the host to build the next.
using System;
using System.Collections.Generic;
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

        // As in the engine, a scene loads at the end of the frame; an async load waits while allowSceneActivation is off.
        sealed class Load : AsyncOperation { internal string m_name; internal LoadSceneMode m_mode; internal int m_index; }
        static readonly List<Load> s_pending = new List<Load>();

        /// <summary>
        /// A scene loaded by index is named "Scene" followed by the index here, while Unity gives
        /// the scene's real name from the build settings.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) { Queue("Scene" + sceneBuildIndex, LoadSceneMode.Single, sceneBuildIndex); }
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        /// <summary>
        /// Unity takes the build index from the build settings and rejects a name that isn't there;
        /// here any name loads and gets the active scene's index plus one.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode, s_active.buildIndex + 1); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Queue("Scene" + sceneBuildIndex, LoadSceneMode.Single, sceneBuildIndex); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(sceneName, mode, s_active.buildIndex + 1); }

        static AsyncOperation Queue(string sceneName, LoadSceneMode mode, int index)
        {
            var op = new Load { m_name = sceneName, m_mode = mode, m_index = index, m_progress = 0.9f };
            s_pending.Add(op);
            return op;
        }

        internal static void Reset() { s_pending.Clear(); s_active = new Scene { name = "Boot", buildIndex = 0 }; }

        internal static void ActivatePending()
        {
            foreach (Load op in s_pending.ToArray())
            {
                if (!op.allowSceneActivation) continue;
                s_pending.Remove(op);
                Debug.Log("SceneManager.LoadScene " + op.m_name);
                if (op.m_mode == LoadSceneMode.Single) { EngineHost.UnloadScene(); sceneUnloaded?.Invoke(s_active); }
                s_active = new Scene { name = op.m_name, buildIndex = op.m_index };
                Time.LevelLoaded();
                if (EngineHost.SceneBuilder != null) EngineHost.BuildScene(() => EngineHost.SceneBuilder(op.m_name));
                EngineHost.SendToAll("OnLevelWasLoaded", op.m_index);
                sceneLoaded?.Invoke(s_active, op.m_mode);
                op.Finish();
            }
        }
    }
}
