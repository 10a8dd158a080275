// Stand-in for DOTween's extension methods (DG.Tweening): tween settings and control, and the shortcuts the game calls.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            t.easeCurve = null;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            t.easeCurve = animCurve;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.id = id;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        /// <summary>true: the tween runs on unscaled time, whatever Time.timeScale is.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.independentUpdate = isIndependentUpdate;
            return t;
        }

        /// <summary>-1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        /// <summary>Adds the tween at the end of the sequence, which plays it from then on.</summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            DOTween.Remove(t);
            t.autoKill = false;
            s.children.Add(new System.Collections.Generic.KeyValuePair<float, Tween>(s.duration, t));
            s.duration += t.FullDuration;
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            // A null tween is passed over, as DOTween does (with a warning).
            if (t == null || t.isKilled)
                return;
            if (complete)
                t.Complete();
            t.isKilled = true;
            t.isPlaying = false;
            DOTween.Remove(t);
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.isPlaying = false;
            return t;
        }

        public static bool IsPlaying(this Tween t)
        {
            return !t.isKilled && t.isPlaying;
        }

        /// <summary>Goes to the end at once, running OnComplete.</summary>
        public static void Complete(this Tween t)
        {
            if (t.isKilled || t.loops < 0)
                return;
            t.isBackwards = false;
            t.Goto(t.FullDuration);
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (t.isKilled)
                return;
            if (changeDelayTo >= 0f)
                t.delay = changeDelayTo;
            t.isBackwards = false;
            t.Goto(includeDelay ? 0f : t.delay);
            t.isPlaying = true;
        }

        public static void PlayForward(this Tween t)
        {
            if (t.isKilled || t.isComplete)
                return;
            t.isBackwards = false;
            t.isPlaying = true;
        }

        public static void PlayBackwards(this Tween t)
        {
            if (t.isKilled || t.position <= 0)
                return;
            t.isBackwards = true;
            t.isPlaying = true;
        }
    }

    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration)
        {
            return MoveAxis(target, false, 0, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return MoveAxis(target, true, 0, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return MoveAxis(target, true, 1, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveZ(this Transform target, float endValue, float duration)
        {
            return MoveAxis(target, true, 2, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localPosition, v => target.localPosition = v, endValue, duration).SetTarget(target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration).SetTarget(target);
        }

        /// <summary>With LocalAxisAdd (the only mode here) the end value is a rotation added on the local axes.</summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration,
            RotateMode mode)
        {
            return DOTween.Add<Quaternion, Vector3, QuaternionOptions>(() => target.localRotation, q => target.localRotation = q, endValue, duration,
                (s, e, p) => s * Quaternion.Euler(e * p), target);
        }

        /// <summary>Moves through the way points from where the target is.</summary>
        public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration,
            PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
        {
            // pathType, pathMode and resolution are ignored here, so CatmullRom paths also go
            // straight between the points, while DOTween curves them.
            return DOTween.Add<Vector3, Path, PathOptions>(() => target.position, v => target.position = v, new Path(path), duration,
                (s, e, p) => e.Evaluate(s, p), target);
        }

        /// <summary>Shakes the position along the punch, fading out, and ends where it started.</summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f,
            bool snapping = false)
        {
            // snapping is ignored here, though DOTween rounds the values to whole numbers when it
            // is true. elasticity also differs: it scales the whole shake here, so 0 gives no
            // movement, while in DOTween it sets how far the bounce goes past the start, and 0
            // still shakes between the start and the punch.
            return DOTween.Add<Vector3, Vector3, VectorOptions>(() => target.localPosition, v => target.localPosition = v, punch, duration,
                (s, e, p) => s + e * (Mathf.Sin(p * Mathf.PI * vibrato) * (1f - p) * elasticity), target).SetEase(Ease.Linear);
        }

        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
        {
            return DOTween.To(() => target.volume, v => target.volume = v, endValue, duration).SetTarget(target);
        }

        public static TweenerCore<float, float, FloatOptions> DOPitch(this AudioSource target, float endValue, float duration)
        {
            return DOTween.To(() => target.pitch, v => target.pitch = v, endValue, duration).SetTarget(target);
        }

        // Only the one axis is written, so tweens on the other axes can run at the same time.
        private static TweenerCore<Vector3, Vector3, VectorOptions> MoveAxis(Transform target, bool local, int axis, float endValue, float duration)
        {
            DOGetter<Vector3> getter = () => local ? target.localPosition : target.position;
            DOSetter<Vector3> setter = v =>
            {
                Vector3 current = getter();
                if (axis == 0) current.x = v.x;
                else if (axis == 1) current.y = v.y;
                else current.z = v.z;
                if (local) target.localPosition = current;
                else target.position = current;
            };
            return DOTween.To(getter, setter, new Vector3(endValue, endValue, endValue), duration).SetTarget(target);
        }

        internal static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
        }
    }
}
