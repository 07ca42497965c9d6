// Stand-in for DOTween's Sequence (DG.Tweening): tweens and callbacks placed on one timeline.
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        struct Item { public float at; public Tween tween; public TweenCallback callback; }

        readonly List<Item> _items = new List<Item>();
        float _lastAppendAt;
        float _loopTime = -1f;     // time already reached in the current loop

        internal Sequence() { ease = Ease.Linear; }

        internal void Add(float at, Tween t)
        {
            if (t == null) return;
            DOTween.Remove(t);
            t.isSequenced = true;
            t.active = true;
            _items.Add(new Item { at = at, tween = t });
            float end = at + t.delay + (t.loops < 0 ? t.duration : t.duration * t.loops);
            if (end > duration) duration = end;
        }

        internal void AddCallback(float at, TweenCallback cb)
        {
            _items.Add(new Item { at = at, callback = cb });
            if (at > duration) duration = at;
        }

        public Sequence Append(Tween t) { _lastAppendAt = duration; Add(duration, t); return this; }
        /// <summary>
        /// Join reuses the time of the last Append or AppendInterval only. In DOTween, Insert also
        /// moves that time, so a Join after an Insert starts with the inserted tween there, but not
        /// here.
        /// </summary>
        public Sequence Join(Tween t) { Add(_lastAppendAt, t); return this; }
        public Sequence Insert(float atPosition, Tween t) { Add(atPosition, t); return this; }
        public Sequence AppendInterval(float interval) { _lastAppendAt = duration; duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) { AddCallback(duration, callback); return this; }
        public Sequence InsertCallback(float atPosition, TweenCallback callback) { AddCallback(atPosition, callback); return this; }

        internal override void Apply(float t, int loop)
        {
            if (loop != appliedLoop)
            {
                if (appliedLoop >= 0) ApplyStart();
                appliedLoop = loop;
                _loopTime = -1f;
            }
            float from = _loopTime;
            foreach (Item item in _items.ToArray())
            {
                if (!active) return;
                if (item.callback != null)
                {
                    if (item.at > from && item.at <= t) item.callback();
                    continue;
                }
                Tween tw = item.tween;
                if (!tw.active || t < item.at) continue;
                float local = t - item.at - tw.delay;
                if (local < 0f) continue;
                if (tw.isComplete) continue;
                tw.Goto(local);
            }
            _loopTime = t;
        }

        internal override void ApplyStart()
        {
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                Tween tw = _items[i].tween;
                if (tw == null || !tw.started) continue;
                tw.Rewind();
                tw.isPlaying = true;
            }
            _loopTime = -1f;
        }

        internal void KillNested()
        {
            foreach (Item item in _items)
                if (item.tween != null) item.tween.active = false;
        }
    }
}
