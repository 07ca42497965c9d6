// Stand-in for the engine's UnityEvent and UnityAction (UnityEngine.Events): listener lists and the persistent calls an asset keeps.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Listeners added at run time are kept as delegates beside the persistent calls an asset
    /// carries, and Invoke reaches those persistent calls by reflection.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> m_listeners = new List<Delegate>();
        // The calls an asset's event holds (a target object and a method of it, as the editor sets them);
        // copied with the asset, each to its own copy of the target.
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        protected void Add(Delegate d) { if (d != null) m_listeners.Add(d); }
        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
                if (Object.Alive(call.m_Target))
                    call.m_Target.GetType().GetMethod(call.m_MethodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Invoke(call.m_Target, System.Reflection.BindingFlags.DoNotWrapExceptions, null, args, null);
        }
        protected void Remove(Delegate d) { m_listeners.Remove(d); }
        public override string ToString() { return base.ToString() + " " + m_listeners.Count + " listeners"; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { InvokePersistent(null); foreach (Delegate d in m_listeners.ToArray()) ((UnityAction)d)(); }
    }
    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { InvokePersistent(new object[] { arg0 }); foreach (Delegate d in m_listeners.ToArray()) ((UnityAction<T0>)d)(arg0); }
    }
    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        /// <summary>
        /// With two arguments this stub runs only the runtime listeners and skips the persistent
        /// calls, unlike Unity, which invokes both.
        /// </summary>
        public void Invoke(T0 arg0, T1 arg1) { foreach (Delegate d in m_listeners.ToArray()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }
    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        /// <summary>
        /// The three-argument event has no Invoke in this stub, unlike Unity, where it has one.
        /// </summary>
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
    }

    [Serializable]
    public class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
    }
}

namespace UnityEditor.Events
{
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>The editor's way to give an asset's event a call that is kept (and copied) with the asset.</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.m_PersistentCalls.Add(new PersistentCall { m_Target = (Object)call.Target, m_MethodName = call.Method.Name });
        }
    }
}
