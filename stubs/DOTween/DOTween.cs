// Stand-in for DOTween's DOTween class (DG.Tweening): the tween list, To/Sequence, and Kill/Rewind/Pause/IsTweening by target or id.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> _tweens = new List<Tween>();
        static DOTweenComponent _component;

        internal static void Add(Tween t)
        {
            if (_component == null)
            {
                var go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                _component = go.AddComponent<DOTweenComponent>();
            }
            _tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            _tweens.Remove(t);
        }

        /// <summary>Advances every playing tween; called once a frame by the hidden manager.</summary>
        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in _tweens.ToArray())
            {
                if (!t.active) { _tweens.Remove(t); continue; }
                // A tween whose target object was destroyed is killed, not run.
                var targetObject = t.target as Object;
                if (!ReferenceEquals(targetObject, null) && targetObject == null) { Kill(t, false); continue; }
                t.Advance(t.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
            }
        }

        internal static void KillAll(DOTweenComponent component)
        {
            if (!ReferenceEquals(component, _component)) return;
            foreach (Tween t in _tweens.ToArray()) Kill(t, false);
            _tweens.Clear();
        }

        static List<Tween> Find(object targetOrId)
        {
            return _tweens.FindAll(t => t.active && t.Matches(targetOrId));
        }

        internal static void Kill(Tween t, bool complete)
        {
            if (!t.active) return;
            if (complete) t.GotoEnd();
            t.active = false;
            var seq = t as Sequence;
            if (seq != null) seq.KillNested();
            _tweens.Remove(t);
        }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Add(s);
            return s;
        }

        static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            System.Func<T, T, float, T> lerp)
        {
            var tw = new Tweener { duration = duration };
            T start = default(T);
            tw.startup = () => start = getter();
            // Incremental loops carry on from where the last loop ended: loop n runs from
            // lerp(start, end, n) to lerp(start, end, n + 1).
            tw.apply = (p, loop) => setter(lerp(start, endValue, tw.loopType == LoopType.Incremental ? loop + p : p));
            Add(tw);
            return tw;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, p) => Mathf.RoundToInt(a + (b - a) * p));
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p);
        }

        /// <summary>A tween of a plain number from startValue to endValue, handed to the setter.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return To(() => startValue, setter, endValue, duration);
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            var found = Find(targetOrId);
            foreach (Tween t in found) Kill(t, complete);
            return found.Count;
        }

        /// <summary>
        /// includeDelay is ignored in this stub, unlike DOTween, where false rewinds a tween to the
        /// end of its delay instead of to its start.
        /// </summary>
        public static int Rewind(object targetOrId, bool includeDelay = true)
        {
            var found = Find(targetOrId);
            foreach (Tween t in found) t.Rewind();
            return found.Count;
        }

        public static int Pause(object targetOrId)
        {
            var found = Find(targetOrId);
            foreach (Tween t in found) t.isPlaying = false;
            return found.Count;
        }

        /// <summary>
        /// Play and Complete are internal in this stub, though DOTween makes both public.
        /// </summary>
        internal static int Play(object targetOrId)
        {
            var found = Find(targetOrId);
            foreach (Tween t in found) if (!t.isComplete) t.isPlaying = true;
            return found.Count;
        }

        internal static int Complete(object targetOrId)
        {
            var found = Find(targetOrId);
            foreach (Tween t in found) t.GotoEnd();
            return found.Count;
        }

        /// <summary>
        /// Only playing tweens count here, unlike DOTween's IsTweening, which by default is true
        /// for any active tween, paused or not, and checks playing only when alsoCheckIfIsPlaying
        /// is true.
        /// </summary>
        public static bool IsTweening(object targetOrId)
        {
            return _tweens.Exists(t => t.active && t.isPlaying && t.Matches(targetOrId));
        }
    }

    /// <summary>The hidden object whose Update moves the tweens each frame; with it go its tweens.</summary>
    internal class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update(Time.deltaTime, Time.unscaledDeltaTime);
        }

        void OnDestroy()
        {
            DOTween.KillAll(this);
        }
    }
}
