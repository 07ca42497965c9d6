// Stand-in for the engine's AssetBundle (UnityEngine): a bundle file read as a zip archive of named assets
// (text as TextAsset, images as Texture2D); other assets asked for are blank placeholders as from Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> m_entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();

        AssetBundle(byte[] data, string name)
        {
            this.name = name;
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/")) continue;
                        var ms = new MemoryStream();
                        using (Stream s = e.Open()) s.CopyTo(ms);
                        m_entries[e.FullName] = ms.ToArray();
                    }
            }
            catch (InvalidDataException) { }
            lock (s_loaded) s_loaded.Add(this);
        }

        public static AssetBundle LoadFromFile(string path) { return File.Exists(path) ? new AssetBundle(File.ReadAllBytes(path), Path.GetFileName(path)) : null; }
        public static AssetBundle LoadFromMemory(byte[] binary) { return binary == null ? null : new AssetBundle(binary, "memory"); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return Done(LoadFromFile(path)); }
        /// <summary>
        /// Requests are finished before they are returned, while Unity's finish over later frames.
        /// </summary>
        static AssetBundleCreateRequest Done(AssetBundle b) { var r = new AssetBundleCreateRequest { m_bundle = b }; r.Finish(); return r; }
        public bool Contains(string name) { return Find(name) != null; }

        string Find(string name)
        {
            return m_entries.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase))
                ?? m_entries.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileName(k), name, StringComparison.OrdinalIgnoreCase));
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
        public Object LoadAsset(string name, Type type)
        {
            string key = Find(name);
            // A name not in the bundle still gives a Resources placeholder, where Unity returns
            // null.
            if (key == null) return Resources.Load(Path.GetFileNameWithoutExtension(name), type);
            byte[] data = m_entries[key];
            string ext = Path.GetExtension(key).ToLowerInvariant();
            if (typeof(Texture).IsAssignableFrom(type) || (type == typeof(Object) && (ext == ".png" || ext == ".jpg" || ext == ".jpeg")))
            {
                var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(key) };
                tex.LoadImage(data);
                return tex;
            }
            if (type == typeof(Object) || type == typeof(TextAsset)) return new TextAsset(data) { name = Path.GetFileNameWithoutExtension(key) };
            return Resources.Load(Path.GetFileNameWithoutExtension(key), type);
        }
        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { var r = new AssetBundleRequest { m_asset = LoadAsset(name, type) }; r.Finish(); return r; }
        public Object[] LoadAllAssets() { return m_entries.Keys.Select(k => LoadAsset(k)).ToArray(); }
        public Object Load(string name) { return LoadAsset(name); }
        public Object Load(string name, Type type) { return LoadAsset(name, type); }
        /// <summary>
        /// The flag is ignored, so objects already loaded from the bundle stay usable; in Unity,
        /// true would destroy them.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { lock (s_loaded) s_loaded.Remove(this); m_entries.Clear(); }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_bundle;
        public AssetBundle assetBundle { get { return m_bundle; } }
    }
    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset { get { return m_asset; } }
    }
}
