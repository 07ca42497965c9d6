// Stand-in for RAIN's working memory (RAIN.Memory): named items of any type.
using System.Collections.Generic;

namespace RAIN.Memory
{
    public abstract class RAINMemory
    {
        public abstract T GetItem<T>(string name);
        public abstract void SetItem<T>(string name, T value);
        public abstract void Clear();
    }

    public class BasicMemory : RAINMemory
    {
        readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        /// <summary>The item, or the type's default when it is missing or of another type.</summary>
        public override T GetItem<T>(string name)
        {
            object value;
            if (name != null && _items.TryGetValue(name, out value) && value is T) return (T)value;
            return default(T);
        }

        public override void SetItem<T>(string name, T value) { _items[name] = value; }

        public override void Clear() { _items.Clear(); }
    }
}
