// Stand-in for DOTween's enums and delegates (DG.Tweening): Ease, LoopType, RotateMode, TweenCallback, DOGetter, DOSetter.
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Only a subset of DOTween's Ease values exists here, and Unset is absent, so the integer
    /// values differ from the real enum.
    /// </summary>
    public enum Ease { Linear, InSine, OutSine, InQuad, OutQuad, InExpo, InCirc, OutBack, OutBounce }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }

    internal static class EaseCurve
    {
        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2f - t);
                case Ease.InExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
                case Ease.InCirc: return 1f - Mathf.Sqrt(1f - t * t);
                case Ease.OutBack:
                    {
                        const float s = 1.70158f;
                        float u = t - 1f;
                        return u * u * ((s + 1f) * u + s) + 1f;
                    }
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
            }
            return t;
        }
    }
}
