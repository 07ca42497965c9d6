// Stand-in for DOTween's ShortcutExtensions (DG.Tweening): DO* tweens of transforms and rigidbodies, and DOKill/DOComplete/DORewind/DOPlay by target.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static T On<T>(this T tween, object target) where T : Tween { tween.target = target; return tween; }

        /// <summary>
        /// The snapping argument is ignored here on every DO* method of this stub, unlike DOTween,
        /// where true rounds the tweened values to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.position, x => target.position = x, endValue, duration).On(target);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration).On(target);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration).On(target);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration).On(target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration).On(target);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(() => target.rotation, q => target.rotation = q, endValue, duration, mode).On(target);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(() => target.localRotation, q => target.localRotation = q, endValue, duration, mode).On(target);
        }

        /// <summary>
        /// Rotation as euler angles from the start: Fast takes the short way to endValue,
        /// FastBeyond360 turns the full difference of the angles, LocalAxisAdd adds endValue to the
        /// start rotation on its own axes.
        /// </summary>
        static Tweener Rotate(DOGetter<Quaternion> get, DOSetter<Quaternion> set, Vector3 endValue, float duration, RotateMode mode)
        {
            Quaternion startRot = Quaternion.identity;
            Vector3 delta = Vector3.zero;
            var tw = DOTween.To(() => 0f, p =>
            {
                if (mode == RotateMode.LocalAxisAdd) set(startRot * Quaternion.Euler(delta * p));
                else set(Quaternion.Euler(startRot.eulerAngles + delta * p));
            }, 1f, duration);
            System.Action first = tw.startup;
            tw.startup = () =>
            {
                first();
                startRot = get();
                if (mode == RotateMode.LocalAxisAdd) { delta = endValue; return; }
                Vector3 s = startRot.eulerAngles;
                delta = endValue - s;
                if (mode == RotateMode.Fast)
                    delta = new Vector3(Mathf.DeltaAngle(s.x, endValue.x), Mathf.DeltaAngle(s.y, endValue.y), Mathf.DeltaAngle(s.z, endValue.z));
            };
            return tw;
        }

        /// <summary>Shakes the local rotation by punch, vibrato times, dying out back to the start.</summary>
        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = Vector3.zero;
            var tw = DOTween.To(() => 0f, p =>
            {
                float swing = Mathf.Sin(p * vibrato * Mathf.PI) * (1f - p);
                if (elasticity < 1f && swing < 0f) swing *= elasticity;
                target.localEulerAngles = start + punch * swing;
            }, 1f, duration).On(target);
            tw.ease = Ease.Linear;
            System.Action first = tw.startup;
            tw.startup = () => { first(); start = target.localEulerAngles; };
            return tw;
        }

        /// <summary>
        /// The position is set directly here, unlike DOTween, which moves a Rigidbody through
        /// MovePosition; DORotate below likewise sets rotation instead of calling MoveRotation.
        /// </summary>
        public static Tweener DOMove(this Rigidbody target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.position, x => target.position = x, endValue, duration).On(target);
        }

        public static Tweener DORotate(this Rigidbody target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(() => target.rotation, q => target.rotation = q, endValue, duration, mode).On(target);
        }

        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
        public static int DOComplete(this Component target) { return DOTween.Complete(target); }
        public static int DORewind(this Component target) { return DOTween.Rewind(target); }
        public static int DOPlay(this Component target) { return DOTween.Play(target); }
    }
}
