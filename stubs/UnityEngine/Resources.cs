// Stand-in for the engine's Resources (UnityEngine): files under the data folder's Resources, else blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static readonly string[] s_textExtensions = { ".txt", ".bytes", ".json", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        /// <summary>
        /// A missing asset often yields a placeholder here, while Unity returns null when nothing
        /// exists at the path.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = path + "|" + systemTypeInstance.FullName;
            lock (s_cache)
            {
                if (s_cache.TryGetValue(key, out Object cached) && Object.Alive(cached)) return cached;
                Object o = FromFile(path, systemTypeInstance) ?? Placeholder(path, systemTypeInstance);
                s_cache[key] = o;
                return o;
            }
        }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        /// <summary>
        /// Loads synchronously before returning, whereas Unity's LoadAsync loads in the background
        /// across later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { m_asset = Load(path, type) };
            r.Finish();
            return r;
        }

        /// <summary>
        /// Frees nothing here; Unity unloads assets no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
        /// <summary>
        /// Does nothing here, while Unity unloads the given asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        // The stand-in keeps no list of loaded assets: this finds what the scene's objects hold (as FindObjectsOfType).
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindObjectsOfType<T>(); }

        // A file: DATA/Resources/<path>.<ext> (or the assets folder's Resources); text as TextAsset, images as Texture2D.
        static Object FromFile(string path, Type type)
        {
            foreach (string root in new[] { Path.Combine(Application.DataRoot, "Resources"), Path.Combine(Application.dataPath, "Resources") })
            {
                string dir = Path.GetDirectoryName(Path.Combine(root, path));
                if (!Directory.Exists(dir)) continue;
                string name = Path.GetFileName(path);
                string[] files = Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).ToArray();
                // The second match accepts a path that still includes the extension, which Unity
                // does not, since its Resources paths must omit it.
                string file = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name) ?? files.FirstOrDefault(f => Path.GetFileName(f) == name);
                if (file == null) continue;
                byte[] bytes = File.ReadAllBytes(file);
                string ext = Path.GetExtension(file).ToLowerInvariant();
                bool image = ext == ".png" || ext == ".jpg" || ext == ".jpeg";
                if (typeof(Texture).IsAssignableFrom(type) || (image && !typeof(TextAsset).IsAssignableFrom(type) && (type == typeof(Object) || type.IsAssignableFrom(typeof(Texture2D)))))
                {
                    var tex = new Texture2D(2, 2) { name = name };
                    tex.LoadImage(bytes);
                    return tex;
                }
                if (type == typeof(Sprite) && image)
                {
                    var tex = new Texture2D(2, 2) { name = name };
                    tex.LoadImage(bytes);
                    return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
                if (type.IsAssignableFrom(typeof(TextAsset)) && (s_textExtensions.Contains(ext) || typeof(TextAsset) == type || ext == "" ))
                    return new TextAsset(bytes) { name = name };
            }
            return null;
        }

        // The blank placeholder: a prefab when the last path segment names a component type, else blank art.
        static Object Placeholder(string path, Type type)
        {
            string name = Path.GetFileName(path);
            Type component = EngineHost.FindType(name);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || (type == typeof(Object) && component != null))
            {
                GameObject prefab = BlankPrefab(name, component ?? (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract ? type : null));
                if (type == typeof(GameObject) || type == typeof(Object)) return prefab;
                return prefab.GetComponent(type);
            }
            if (type == typeof(TextAsset)) return null;
            if (type == typeof(Object) || typeof(Texture).IsAssignableFrom(type)) return new Texture2D(4, 4) { name = name };
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            if (!type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null && !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var o = (Object)Activator.CreateInstance(type, true);
                o.name = name;
                return o;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) { var so = ScriptableObject.CreateInstance(type); so.name = name; return so; }
            return null;
        }

        /// <summary>An asset (inactive template, outside the scene) GameObject carrying the component; its serialized
        /// component (and GameObject) fields hold child objects carrying those components, a few levels deep.</summary>
        internal static GameObject BlankPrefab(string name, Type component)
        {
            bool was = EngineHost.s_buildingAsset;
            EngineHost.s_buildingAsset = true;
            try
            {
                var go = new GameObject(name);
                if (component != null) Fill(go.AddComponent(component), 0);
                return go;
            }
            finally { EngineHost.s_buildingAsset = was; }
        }

        static bool KeepsStaticInstance(Type t)
        {
            const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            if (t.Assembly == typeof(Object).Assembly) return false;   // the engine's and libraries' own types (Camera.main...) are parts
            return t.GetFields(statics).Any(f => typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.IsAssignableFrom(t))
                || t.GetProperties(statics).Any(p => typeof(Component).IsAssignableFrom(p.PropertyType) && p.PropertyType.IsAssignableFrom(t));
        }

        static void Fill(Component c, int depth)
        {
            if (depth >= 3) return;
            foreach (FieldInfo f in Cloner.SerializedFields(c.GetType()))
            {
                if (f.GetValue(c) is Object existing && Object.Alive(existing)) continue;
                Type ft = f.FieldType;
                if (ft == typeof(GameObject))
                {
                    var child = new GameObject(f.Name);
                    child.transform.SetParent(c.transform, false);
                    f.SetValue(c, child);
                }
                else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !ft.IsGenericTypeDefinition)
                {
                    // A prefab cannot hold the scene's own objects (game types keeping a static instance of themselves): such fields stay empty.
                    if (KeepsStaticInstance(ft)) continue;
                    // A field of the filled component's own type links other instances at run time; one naming an
                    // enclosing part (e.g. a part's owner) points to it.
                    if (ft != typeof(Transform) && ft.IsAssignableFrom(c.GetType())) continue;
                    Component owner = ft == typeof(Transform) ? null : c.gameObject.GetComponentsInParent(ft, true).FirstOrDefault();
                    if (owner != null) { f.SetValue(c, owner); continue; }
                    var child = new GameObject(f.Name);
                    child.transform.SetParent(c.transform, false);
                    Component cc = ft == typeof(Transform) ? child.transform : child.AddComponent(ft);
                    f.SetValue(c, cc);
                    if (ft != typeof(Transform)) Fill(cc, depth + 1);
                }
            }
        }
    }
}
