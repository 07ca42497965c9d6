// Stand-in for the engine's coroutine types (UnityEngine): Coroutine, YieldInstruction and the waits.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal string m_methodName;
        internal bool m_done;
        internal int m_stepFrame = -1;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        object m_wait;
        float m_resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_owner = owner; m_root = routine; m_methodName = methodName;
            if (routine != null) m_stack.Push(routine);
        }

        internal void Stop() { m_done = true; m_stack.Clear(); m_owner?.m_coroutines.Remove(this); }


        // Ready: the current wait is over (endOfFrame says which phase of the frame is running).
        internal bool Ready(bool endOfFrame)
        {
            if (m_done) return false;
            object w = m_wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w == null) return true;
            if (w is WaitForSeconds ws) return Time.time >= m_resumeAt;
            if (w is Coroutine c) return c.m_done;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            if (w is AsyncOperation ao) return ao.isDone;
            return true;
        }

        // Step: run the routine to its next yield (nested IEnumerators run as part of it).
        internal void Step()
        {
            m_stepFrame = Time.frameCount;
            while (m_stack.Count > 0)
            {
                IEnumerator top = m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (m_done) return;
                if (!more) { m_stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { m_stack.Push(nested); continue; }
                m_wait = y;
                if (y is WaitForSeconds ws) m_resumeAt = Time.time + ws.m_Seconds;
                return;
            }
            m_done = true;
            m_owner?.m_coroutines.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return !m_predicate(); } }
    }

    // AsyncOperation: done when its work is done (the stand-ins finish their work at once or in the background).
    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool m_isDone;
        internal float m_progress;
        public bool isDone { get { return m_isDone; } }
        public float progress { get { return m_isDone ? 1f : m_progress; } }
        /// <summary>
        /// In this stub the value is stored and then ignored. In Unity, setting it to false holds a
        /// scene load at progress 0.9 with isDone still false.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        internal void Finish() { m_isDone = true; }
    }
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset { get { return m_asset; } }
    }
}
