// Stub-only API (no engine counterpart): the frame loop and lifecycle that the engine's player runs.
// The host (player/, tests) calls RunFrame/RunFrames; Reset destroys everything (for tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal sealed class Invocation
        {
            public readonly string Method; public float At; public readonly float Repeat;
            public Invocation(string method, float at, float repeat) { Method = method; At = at; Repeat = repeat; }
        }

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Object> s_pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> s_timedDestroy = new List<KeyValuePair<Object, float>>();
        [ThreadStatic] internal static bool s_buildingAsset;
        static readonly object s_lock = new object();

        /// <summary>The active scene's root objects (objects without a parent), in creation order.</summary>
        public static GameObject[] RootObjects { get { return AllSceneObjects().Where(g => g.transform.parent == null).ToArray(); } }

        /// <summary>Runs one frame: Start of new behaviours, Update, Invokes, coroutines, LateUpdate, OnGUI, end-of-frame coroutines, destroys, scene loads.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            MonoBehaviour[] all = s_behaviours.ToArray();
            foreach (MonoBehaviour mb in all)
                if (Object.Alive(mb) && mb.m_awoken && !mb.m_started && mb.isActiveAndEnabled)
                {
                    mb.m_started = true;
                    if (Call(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
                }
            all = s_behaviours.ToArray();
            foreach (MonoBehaviour mb in all) if (Object.Alive(mb) && mb.m_started && mb.isActiveAndEnabled) Call(mb, "FixedUpdate");
            foreach (MonoBehaviour mb in all) if (Object.Alive(mb) && mb.m_started && mb.isActiveAndEnabled) Call(mb, "Update");
            foreach (MonoBehaviour mb in all)
            {
                if (!Object.Alive(mb)) continue;
                foreach (Invocation inv in mb.m_invokes.ToArray())
                {
                    if (inv.At > Time.time || !mb.m_invokes.Contains(inv)) continue;
                    if (inv.Repeat > 0f) inv.At += inv.Repeat; else mb.m_invokes.Remove(inv);
                    if (FindMethod(mb.GetType(), inv.Method, 0) == null) Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + inv.Method + " couldn't be called.");
                    else Call(mb, inv.Method);
                }
            }
            RunCoroutines(all, false);
            foreach (MonoBehaviour mb in all) if (Object.Alive(mb) && mb.m_started && mb.isActiveAndEnabled) Call(mb, "LateUpdate");
            RunGUIPass(null, null, null);
            RunCoroutines(s_behaviours.ToArray(), true);
            foreach (var kv in s_timedDestroy.ToArray())
                if (kv.Value <= Time.time) { s_timedDestroy.Remove(kv); QueueDestroy(kv.Key); }
            while (s_pendingDestroy.Count > 0)
            {
                Object o = s_pendingDestroy[0];
                s_pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
            s_behaviours.RemoveAll(mb => mb.m_destroyed);
            lock (s_lock) s_objects.RemoveAll(g => g.m_destroyed);
            SceneManagement.SceneManager.ActivatePending();
            Input.EndFrame();
        }

        /// <summary>Input the host gives (the engine reads it from the device): a key or mouse button held or not.</summary>
        public static void SetKey(KeyCode key, bool down) { if (down) Input.s_keys.Add(key); else Input.s_keys.Remove(key); }
        /// <summary>The mouse position (pixels, origin bottom left) and whether the left button is held.</summary>
        public static void SetMouse(Vector3 position, bool leftButtonDown) { Input.mousePosition = position; SetKey(KeyCode.Mouse0, leftButtonDown); }

        public static void RunFrames(int n, float deltaTime = 1f / 30f) { for (int i = 0; i < n; i++) RunFrame(deltaTime); }

        /// <summary>The controls that the last OnGUI pass laid out (windows, scroll views, labels, buttons, text fields), a line each, indented by nesting.</summary>
        public static IReadOnlyList<string> GUIControls { get { return GUI.s_lastPass; } }

        /// <summary>A click on the GUI button with this text (surrounding spaces aside): an OnGUI pass in which the first such button answers true, once. False when none took it.</summary>
        public static bool PressGUIButton(string text) { return RunGUIPass(text, null, null); }

        /// <summary>Typing into the GUI text field laid out right after the label with this text: an OnGUI pass in which it answers the text. False when none took it.</summary>
        public static bool TypeGUIField(string label, string text) { return RunGUIPass(null, label, text); }

        static bool RunGUIPass(string press, string fieldLabel, string typed)
        {
            GUI.BeginPass(press, fieldLabel, typed);
            foreach (MonoBehaviour mb in s_behaviours.ToArray()) if (Object.Alive(mb) && mb.m_started && mb.isActiveAndEnabled) Call(mb, "OnGUI");
            return GUI.EndPass();
        }

        /// <summary>Destroys every object (also the ones kept across scene loads) and starts the clock again.</summary>
        public static void Reset()
        {
            foreach (GameObject root in RootObjects) DestroyNow(root);
            lock (s_lock) s_objects.Clear();
            s_behaviours.Clear(); s_pendingDestroy.Clear(); s_timedDestroy.Clear();
            Input.s_keys.Clear(); Input.s_prevKeys.Clear();
            QuitRequested = false;
            SceneManagement.SceneManager.Reset();
            Time.ResetClock();
        }

        /// <summary>Set when the game called Application.Quit: the host ends its loop.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Sends a message (as SendMessage) to every active object, e.g. "OnApplicationPause" with true.</summary>
        public static void SendToAll(string methodName, object value)
        {
            foreach (GameObject go in AllSceneObjects().ToArray())
                if (go.activeInHierarchy) Send(go, methodName, value);
        }

        /// <summary>Builds a scene as the engine loads one: the objects and components that <paramref name="build"/> makes
        /// all exist before the first Awake/OnEnable runs; then the active ones wake, in the order they were made.</summary>
        public static void BuildScene(Action build)
        {
            bool was = s_buildingScene;
            s_buildingScene = true;
            try { build(); }
            finally { s_buildingScene = was; }
            if (was) return;
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (Object.Alive(mb) && mb.gameObject.activeInHierarchy) Awaken(mb);
        }
        static bool s_buildingScene;

        /// <summary>Called (inside BuildScene) by SceneManager.LoadScene/Application.LoadLevel after the old scene's objects are gone: the host builds the named scene.</summary>
        public static Action<string> SceneBuilder;

        static void RunCoroutines(MonoBehaviour[] all, bool endOfFrame)
        {
            int frame = Time.frameCount;
            foreach (MonoBehaviour mb in all)
            {
                if (!Object.Alive(mb) || mb.m_coroutines.Count == 0 || !mb.gameObject.activeInHierarchy) continue;
                foreach (Coroutine co in mb.m_coroutines.ToArray())
                    if ((endOfFrame || co.m_stepFrame < frame) && co.Ready(endOfFrame)) co.Step();
            }
        }

        internal static void Register(GameObject go) { lock (s_lock) s_objects.Add(go); }

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            GameObject[] copy;
            lock (s_lock) copy = s_objects.ToArray();
            return copy.Where(g => !g.m_destroyed);
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            Cloner.InitSerialized(mb);
            if (c.m_gameObject.m_isAsset) return;
            s_behaviours.Add(mb);
            if (c.m_gameObject.activeInHierarchy) Awaken(mb);
        }

        internal static void AdoptClone(GameObject root)
        {
            Adopt(root);
            if (root.activeInHierarchy) Activate(root);
        }
        static void Adopt(GameObject go)
        {
            go.m_isAsset = false;
            Register(go);
            foreach (Component c in go.m_components) if (c is MonoBehaviour mb) s_behaviours.Add(mb);
            foreach (Transform t in go.transform.m_children) Adopt(t.gameObject);
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (s_buildingScene) return;
            if (!mb.m_awoken) { mb.m_awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && !mb.m_enableCalled && Object.Alive(mb) && mb.gameObject.activeInHierarchy) { mb.m_enableCalled = true; Call(mb, "OnEnable"); }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_enableCalled) return;
            mb.m_enableCalled = false;
            Call(mb, "OnDisable");
        }

        // Activate/Deactivate walk the objects whose own flag is on, below (and including) go.
        internal static void Activate(GameObject go)
        {
            if (go.m_isAsset || !go.m_activeSelf) return;
            foreach (Component c in go.m_components.ToArray()) if (c is MonoBehaviour mb && Object.Alive(mb)) Awaken(mb);
            foreach (Transform t in go.transform.m_children.ToArray()) Activate(t.gameObject);
        }
        internal static void Deactivate(GameObject go)
        {
            if (go.m_isAsset || !go.m_activeSelf) return;
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour mb) { Disable(mb); mb.StopAllCoroutines(); }
            foreach (Transform t in go.transform.m_children.ToArray()) Deactivate(t.gameObject);
        }
        internal static void ParentChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (wasActive && !now) { go.m_activeSelf = true; Deactivate(go); }
            else if (!wasActive && now) Activate(go);
            if (!go.m_isAsset) SendParentChanged(go);
        }

        // The engine's OnTransformParentChanged: to the moved object and everything under it.
        static void SendParentChanged(GameObject go)
        {
            Send(go, "OnTransformParentChanged", null);
            foreach (Transform child in go.transform.m_children.ToArray()) SendParentChanged(child.gameObject);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.m_gameObject == null || b.m_gameObject.m_isAsset || !b.m_gameObject.activeInHierarchy) return;
            if (b.enabled) Awaken(mb); else Disable(mb);
        }

        internal static void QueueDestroy(Object o) { if (!s_pendingDestroy.Contains(o)) s_pendingDestroy.Add(o); }
        internal static void DestroyLater(Object o, float at) { s_timedDestroy.Add(new KeyValuePair<Object, float>(o, at)); }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                DestroyTree(go);
                Transform p = go.transform.m_parent;
                if (p != null) { p.m_children.Remove(go.transform); go.transform.m_parent = null; }
                return;
            }
            if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            if (o is Component c)
            {
                if (c is MonoBehaviour mb) { Disable(mb); if (mb.m_awoken) Call(mb, "OnDestroy"); mb.StopAllCoroutines(); mb.m_invokes.Clear(); }
                c.m_gameObject?.m_components.Remove(c);
            }
            o.m_destroyed = true;
        }
        static void DestroyTree(GameObject go)
        {
            foreach (Transform t in go.transform.m_children.ToArray()) DestroyTree(t.gameObject);
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour mb) { if (mb.m_awoken) Call(mb, "OnDestroy"); mb.StopAllCoroutines(); mb.m_invokes.Clear(); }
                c.m_destroyed = true;
            }
            go.m_destroyed = true;
        }

        // Messages and lifecycle methods: found by name (private ones too), in the type and its bases.
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + parameterCount;
            lock (s_methods)
            {
                if (s_methods.TryGetValue(key, out MethodInfo found)) return found;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition);
                    if (found != null) break;
                }
                s_methods[key] = found;
                return found;
            }
        }

        internal static object Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m == null) return null;
            try { return m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); return null; }
        }

        // A lifecycle method of a plain engine object (ScriptableObject, StateMachineBehaviour).
        internal static object CallOn(object target, string name)
        {
            MethodInfo m = null;
            for (Type t = target.GetType(); t != null && m == null && t != typeof(Object); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        internal static Type FindAnyType(string name)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(name);
                if (t != null) return t;
            }
            return null;
        }

        internal static bool Send(GameObject go, string name, object value)
        {
            bool any = false;
            foreach (Component c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !Object.Alive(mb)) continue;
                MethodInfo m = FindMethod(mb.GetType(), name, 1);
                object[] args = new[] { value };
                if (m == null || (value != null && !m.GetParameters()[0].ParameterType.IsInstanceOfType(value))) { m = FindMethod(mb.GetType(), name, 0); args = null; }
                if (m == null) continue;
                any = true;
                try { m.Invoke(mb, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            }
            return any;
        }

        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        /// <summary>A Component type of the loaded assemblies by its name (or full name); null if none.</summary>
        internal static Type FindType(string name)
        {
            lock (s_types)
            {
                if (s_types.TryGetValue(name, out Type best)) return best;
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    Type t = types.FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x) && !x.IsAbstract && !x.IsGenericTypeDefinition);
                    if (t != null && (best == null || a.GetName().Name == "Game")) best = t;
                }
                s_types[name] = best;
                return best;
            }
        }

        internal static void UnloadScene()
        {
            foreach (GameObject root in RootObjects) if (!root.m_dontDestroy) DestroyNow(root);
        }
    }
}
