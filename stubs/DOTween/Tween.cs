// Stand-in for DOTween's Tween and Tweener (DG.Tweening): timing, loops, ease, callbacks.
using System;

namespace DG.Tweening
{
    /// <summary>
    /// A tween runs its delay once, then its loops; each loop maps the loop's time to a value.
    /// Callbacks fire once each: OnStart at the first update, OnStepComplete at each loop end,
    /// OnComplete at the end of the last loop.
    /// </summary>
    public abstract class Tween
    {
        internal object id;
        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal UnityEngine.AnimationCurve easeCurve;
        internal bool autoKill = true;
        internal bool isIndependentUpdate;
        internal TweenCallback onStart, onStepComplete, onComplete;

        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isSequenced;
        internal bool started;
        internal bool isComplete;
        internal float delayElapsed;
        internal float position;        // time since start, loops included
        internal int completedLoops;
        internal int appliedLoop = -1;

        internal bool Matches(object targetOrId)
        {
            return Equals(id, targetOrId) || (target != null && ReferenceEquals(target, targetOrId));
        }

        /// <summary>Reads the start values the first time the tween runs.</summary>
        internal virtual void Startup() { }

        /// <summary>Puts the tween at time t (0..duration) of the given loop.</summary>
        internal abstract void Apply(float t, int loop);

        /// <summary>Puts the tween back to its state before it ran.</summary>
        internal virtual void ApplyStart() { Apply(0f, 0); }

        internal void EnsureStarted()
        {
            if (started) return;
            started = true;
            Startup();
            if (onStart != null) onStart();
        }

        /// <summary>Moves the tween by dt; delay first, then loops. Used by the manager.</summary>
        internal void Advance(float dt)
        {
            if (!active || !isPlaying || isComplete) return;
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
            }
            Goto(position + dt);
        }

        /// <summary>Goes to a position (loops included), firing the callbacks passed on the way.</summary>
        internal void Goto(float newPosition)
        {
            EnsureStarted();
            position = newPosition;
            bool infinite = loops < 0;
            if (duration <= 0f)
            {
                int last = infinite ? 0 : loops - 1;
                while (completedLoops <= last && active)
                {
                    Apply(0f, completedLoops);
                    completedLoops++;
                    if (onStepComplete != null) onStepComplete();
                    if (infinite) break;
                }
                if (!infinite) Complete();
                return;
            }
            int loop = (int)Math.Floor(position / duration);
            bool ends = !infinite && loop >= loops;
            if (ends) loop = loops - 1;
            while (completedLoops < loop && active)
            {
                Apply(duration, completedLoops);
                completedLoops++;
                if (onStepComplete != null) onStepComplete();
            }
            if (!active) return;
            if (ends)
            {
                Apply(duration, loop);
                completedLoops = loops;
                if (onStepComplete != null) onStepComplete();
                Complete();
            }
            else
            {
                Apply(position - loop * duration, loop);
            }
        }

        void Complete()
        {
            if (isComplete) return;
            isComplete = true;
            isPlaying = false;
            if (onComplete != null) onComplete();
            if (autoKill && !isSequenced) DOTween.Remove(this);
        }

        /// <summary>Back to the start, paused.</summary>
        internal void Rewind()
        {
            if (started) ApplyStart();
            position = 0f;
            delayElapsed = 0f;
            completedLoops = 0;
            appliedLoop = -1;
            isComplete = false;
            isPlaying = false;
        }

        /// <summary>Jumps to the end of the last loop (nothing for endless loops).</summary>
        internal void GotoEnd()
        {
            if (loops < 0 || isComplete) return;
            delayElapsed = delay;
            Goto(duration * loops);
        }

        internal float ProgressAt(float t, int loop)
        {
            float p = duration > 0f ? t / duration : 1f;
            if (p > 1f) p = 1f;
            if (loopType == LoopType.Yoyo && (loop & 1) == 1) p = 1f - p;
            return easeCurve != null ? easeCurve.Evaluate(p) : EaseCurve.Evaluate(ease, p);
        }
    }

    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float, int> apply;

        internal override void Startup() { if (startup != null) startup(); }
        internal override void Apply(float t, int loop) { apply(ProgressAt(t, loop), loop); }
    }
}
