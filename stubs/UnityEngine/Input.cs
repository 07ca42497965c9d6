// Stand-in for the engine's Input (UnityEngine): holds the keys and mouse position that the host sets (EngineHost.SetKey/SetMouse).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Tab = 9, Escape = 27, Space = 32, C = 99, M = 109, N = 110, P = 112, X = 120, Mouse0 = 323
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_prevKeys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyUp(KeyCode key) { return !s_keys.Contains(key) && s_prevKeys.Contains(key); }

        internal static void EndFrame() { s_prevKeys.Clear(); s_prevKeys.UnionWith(s_keys); }
    }
}
