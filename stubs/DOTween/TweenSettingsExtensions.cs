// Stand-in for DOTween's TweenSettingsExtensions (DG.Tweening): the chained Set*/On* settings.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.easeCurve = null; return t; }
        public static T SetEase<T>(this T t, UnityEngine.AnimationCurve animCurve) where T : Tween { t.easeCurve = animCurve; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        /// <summary>
        /// Only an ease is copied here, unlike DOTween, whose TweenParams also carry loops, delay,
        /// callbacks and other settings for SetAs to copy.
        /// </summary>
        public static T SetAs<T>(this T t, TweenParams tweenParams) where T : Tween
        {
            if (tweenParams.ease.HasValue) t.ease = tweenParams.ease.Value;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { if (t.active && !t.isComplete) t.isPlaying = true; return t; }
        public static void Kill(this Tween t, bool complete = false) { DOTween.Kill(t, complete); }
    }

    /// <summary>Settings kept aside and given to tweens with SetAs.</summary>
    public class TweenParams
    {
        internal Ease? ease;
        public TweenParams SetEase(Ease ease) { this.ease = ease; return this; }
    }
}
