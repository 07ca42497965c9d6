// Stand-in for the engine's MonoBehaviour (UnityEngine): coroutines, Invoke, lifecycle state (run by EngineHost).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines are kept in m_coroutines, stepped once when started and then by EngineHost each
    /// frame. Invoke and InvokeRepeating queue an entry due at Time.time plus the delay, and
    /// EngineHost runs it when it is due. A negative repeat means the entry runs once.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started, m_enableCalled;
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
        internal readonly List<EngineHost.Invocation> m_invokes = new List<EngineHost.Invocation>();

        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return new Coroutine(this, null, null) { m_done = true };
            }
            var co = new Coroutine(this, routine, null);
            m_coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = EngineHost.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? EngineHost.FindMethod(GetType(), methodName, 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            Coroutine co = StartCoroutine(routine);
            if (co != null) co.m_methodName = methodName;
            return co;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in m_coroutines.ToArray()) if (c.m_root == routine) c.Stop();
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in m_coroutines.ToArray()) if (c.m_methodName == methodName) c.Stop();
        }
        public void StopAllCoroutines() { foreach (Coroutine c in m_coroutines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) { m_invokes.Add(new EngineHost.Invocation(methodName, Time.time + time, -1f)); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { m_invokes.Add(new EngineHost.Invocation(methodName, Time.time + time, repeatRate)); }
        public void CancelInvoke() { m_invokes.Clear(); }
        public void CancelInvoke(string methodName) { m_invokes.RemoveAll(i => i.Method == methodName); }
    }
}
