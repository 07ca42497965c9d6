// Stand-in for the engine's ScriptableObject and TextAsset (UnityEngine): data assets.
using System;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// CreateInstance builds the object by reflection, then calls Awake and OnEnable. TextAsset
    /// keeps its text as UTF-8 bytes.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineHost.CallOn(so, "Awake");
            EngineHost.CallOn(so, "OnEnable");
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
        public byte[] bytes { get { return m_bytes; } }
        public override string ToString() { return text; }
    }
}
