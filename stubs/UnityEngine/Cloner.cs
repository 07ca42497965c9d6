// Stand-in for the engine's Instantiate copy (UnityEngine): deep copy of an object tree and its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null)
            {
                Object copy = original.ShallowClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            bool was = EngineHost.s_buildingAsset;
            EngineHost.s_buildingAsset = true;
            try
            {
                root = CloneTree(srcRoot, map);
                foreach (var kv in new List<KeyValuePair<object, object>>(map))
                    if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, map, 0);
            }
            finally { EngineHost.s_buildingAsset = was; }
            root.name = srcRoot.name + "(Clone)";
            if (parent != null) { root.transform.m_parent = parent; parent.m_children.Add(root.transform); }
            if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation.Value; }
            else if (parent != null && worldSpace) { root.transform.position = srcRoot.transform.position; root.transform.rotation = srcRoot.transform.rotation; }
            EngineHost.AdoptClone(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, isStatic = src.isStatic };
            go.m_activeSelf = src.m_activeSelf;
            if (src.transform.GetType() != typeof(Transform))
            {
                var t = (Transform)Activator.CreateInstance(src.transform.GetType(), true);
                t.m_gameObject = go;
                t.CopyFrom(go.transform);
                go.ReplaceTransform(t);
            }
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            map[src] = go; map[src.transform] = go.transform;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || !Object.Alive(c)) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_gameObject = go;
                go.m_components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in src.transform.m_children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.m_parent = go.transform;
                go.transform.m_children.Add(cc.transform);
            }
            return go;
        }

        // Serialized fields: public (not [NonSerialized]) or [SerializeField], of a type the engine serializes.
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType, 0))
                        yield return f;
        }

        static bool Serializable(Type t, int depth)
        {
            if (depth > 2) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested containers such as int[][] or List<List<int>> pass this check here, but
            // Unity's serializer skips fields of those types.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType(), depth + 1);
            // A list of arrays or a list of lists passes here as well, because the check only
            // fails beyond depth 2.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], depth + 1);
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericTypeDefinition) return false;
            bool marked = t.IsDefined(typeof(SerializableAttribute), false);
            return t.IsValueType ? (t.Namespace == "UnityEngine" || marked) : marked && !typeof(IDictionary).IsAssignableFrom(t);
        }

        // A new component's serialized fields as the engine's serializer leaves them: no null strings, lists, arrays or serializable objects.
        internal static void InitSerialized(object target) { InitSerialized(target, 0); }
        static void InitSerialized(object target, int depth)
        {
            if (depth > 3) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (!typeof(Object).IsAssignableFrom(t) && !t.IsValueType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    object v = Activator.CreateInstance(t, true);
                    f.SetValue(target, v);
                    if (!(v is IList)) InitSerialized(v, depth + 1);
                }
            }
        }

        // The game's types copy their serialized fields; the stand-in's own (engine) types copy all their fields.
        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            if (src is Behaviour b) ((Behaviour)dst).enabled = b.enabled;
            IEnumerable<FieldInfo> fields = src.GetType().Assembly == typeof(Object).Assembly ? EngineFields(src.GetType()) : SerializedFields(src.GetType());
            foreach (FieldInfo f in fields)
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }
        static IEnumerable<FieldInfo> EngineFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsDefined(typeof(NonSerializedAttribute), false)) yield return f;
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            // A game's serializable struct (a list's item holding the hierarchy's objects) is copied field by field, its references mapped.
            if (v.GetType().IsValueType && !(v.GetType().IsSerializable && v.GetType().Assembly != typeof(Object).Assembly && v.GetType().Assembly != typeof(object).Assembly)) return v;
            if (depth > 7) return null;
            if (v is Array a)
            {
                int[] lengths = new int[a.Rank], idx = new int[a.Rank];
                for (int d = 0; d < a.Rank; d++) lengths[d] = a.GetLength(d);
                Array na = Array.CreateInstance(a.GetType().GetElementType(), lengths);
                for (int i = 0; i < a.Length; i++)
                {
                    for (int d = a.Rank - 1, r = i; d >= 0; r /= lengths[d], d--) idx[d] = r % lengths[d];
                    na.SetValue(CopyValue(a.GetValue(idx), map, depth + 1), idx);
                }
                return na;
            }
            if (v is IList list)
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            object n;
            try { n = Activator.CreateInstance(v.GetType(), true); }
            catch (MissingMethodException) { n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(v.GetType()); }
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }
}
