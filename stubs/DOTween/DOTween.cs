// Stand-in for DOTween's core (DG.Tweening): tweens, sequences and the ticker that plays them on a hidden runner.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InCubic, OutCubic, InOutCubic, OutQuart, OutCirc, InOutElastic }
    public enum LoopType { Restart, Yoyo }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Full3D }
    public enum RotateMode { LocalAxisAdd }

    public abstract class Tween
    {
        internal object id, target;
        internal float duration, delay;
        internal double position; // time from the start, delay included (double, so frame times add up exactly enough)
        internal int loops = 1, playedLoop;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve easeCurve;
        internal bool autoKill = true, isPlaying = true, isBackwards, isComplete, isKilled, started, independentUpdate;
        internal TweenCallback onUpdate, onComplete;

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : delay + duration * loops; } }

        internal virtual void Startup() { }

        internal abstract void Apply(float progress);

        internal void Advance(float deltaTime)
        {
            if (!isBackwards)
            {
                Goto(position + deltaTime);
                return;
            }
            Goto(position - deltaTime);
            if (position <= 0)
            {
                isPlaying = false;
                if (autoKill)
                    this.Kill();
            }
        }

        /// <summary>Sets the values for a time from the start; runs OnUpdate, and OnComplete when the end is reached playing forward.</summary>
        internal void Goto(double to)
        {
            position = Math.Max(0, Math.Min(to, FullDuration));
            double time = position - delay;
            if (time < 0 && !started)
                return;
            if (!started)
            {
                started = true;
                Startup();
            }
            time = Math.Max(time, 0);
            bool end = position >= FullDuration;
            int loop = end ? loops - 1 : duration > 0f ? (int)(time / duration) : 0;
            float progress = end || duration <= 0f ? 1f : (float)((time - loop * (double)duration) / duration);
            if (loop > playedLoop) // a loop ended since the last update: finish it first (a sequence's last tweens complete)
                ApplyEased(loopType == LoopType.Yoyo && playedLoop % 2 == 1 ? 0f : 1f);
            playedLoop = loop;
            ApplyEased(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1f - progress : progress);
            if (onUpdate != null)
                onUpdate();
            if (!end)
                isComplete = false;
            else if (!isComplete && !isBackwards)
            {
                isComplete = true;
                isPlaying = false;
                if (onComplete != null)
                    onComplete();
                if (autoKill)
                    this.Kill();
            }
        }

        private void ApplyEased(float progress)
        {
            Apply(easeCurve != null ? easeCurve.Evaluate(progress) : Evaluate(ease, progress));
        }

        private static float Evaluate(Ease ease, float t)
        {
            string name = ease.ToString();
            if (name.StartsWith("InOut"))
                return t < 0.5f ? Curve(name.Substring(5), 2f * t) / 2f : 1f - Curve(name.Substring(5), 2f - 2f * t) / 2f;
            if (name.StartsWith("In"))
                return Curve(name.Substring(2), t);
            if (name.StartsWith("Out"))
                return 1f - Curve(name.Substring(3), 1f - t);
            return t;
        }

        // The "In" form of each curve; Elastic is drawn as linear.
        private static float Curve(string kind, float t)
        {
            switch (kind)
            {
                case "Sine": return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case "Quad": return t * t;
                case "Cubic": return t * t * t;
                case "Quart": return t * t * t * t;
                case "Circ": return 1f - Mathf.Sqrt(1f - t * t);
                default: return t;
            }
        }
    }

    public abstract class Tweener : Tween { }

    /// <summary>Plays its tweens one after another on its own timeline.</summary>
    public sealed class Sequence : Tween
    {
        internal readonly List<KeyValuePair<float, Tween>> children = new List<KeyValuePair<float, Tween>>();

        internal Sequence() { ease = Ease.Linear; }

        internal override void Apply(float progress)
        {
            float time = progress * duration;
            foreach (KeyValuePair<float, Tween> child in children)
                child.Value.Goto(time - child.Key);
        }
    }

    public class DOTween
    {
        private static DOTweenComponent runner;

        private static List<Tween> Tweens
        {
            get
            {
                if (runner == null)
                {
                    GameObject go = new GameObject("[DOTween]");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    runner = go.AddComponent<DOTweenComponent>();
                }
                return runner.tweens;
            }
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add<float, float, FloatOptions>(getter, setter, endValue, duration, (s, e, p) => s + (e - s) * p);
        }

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Add<int, int, NoOptions>(getter, setter, endValue, duration, (s, e, p) => (int)Math.Round(s + (e - s) * p));
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, (s, e, p) => s + (e - s) * p);
        }

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Add<Color, Color, ColorOptions>(getter, setter, endValue, duration,
                (s, e, p) => new Color(s.r + (e.r - s.r) * p, s.g + (e.g - s.g) * p, s.b + (e.b - s.b) * p, s.a + (e.a - s.a) * p));
        }

        /// <summary>Types the end text over the start text, one character at a time.</summary>
        public static TweenerCore<string, string, StringOptions> To(DOGetter<string> getter, DOSetter<string> setter, string endValue, float duration)
        {
            return Add<string, string, StringOptions>(getter, setter, endValue, duration, (s, e, p) =>
            {
                int count = (int)Math.Round(e.Length * p);
                return e.Substring(0, count) + (s != null && s.Length > count ? s.Substring(count) : "");
            });
        }

        public static TweenerCore<float, float, FloatOptions> To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return To(() => startValue, setter, endValue, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return Add<Color, Color, ColorOptions>(getter, setter, new Color(0f, 0f, 0f, endValue), duration,
                (s, e, p) => new Color(s.r, s.g, s.b, s.a + (e.a - s.a) * p));
        }

        public static Sequence Sequence()
        {
            Sequence sequence = new Sequence();
            Tweens.Add(sequence);
            return sequence;
        }

        /// <summary>Kills the tweens with that id or target, completing them first if asked; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in Tweens.ToArray())
            {
                if (!tween.isKilled && (Equals(tween.id, targetOrId) || Equals(tween.target, targetOrId)))
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            return count;
        }

        internal static TweenerCore<T1, T2, TPlugOptions> Add<T1, T2, TPlugOptions>(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue,
            float duration, Func<T1, T2, float, T1> interpolate, object target = null) where TPlugOptions : struct
        {
            TweenerCore<T1, T2, TPlugOptions> tween = new TweenerCore<T1, T2, TPlugOptions>
            {
                getter = getter, setter = setter, endValue = endValue, duration = duration, interpolate = interpolate, target = target
            };
            Tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            if (runner != null)
                runner.tweens.Remove(tween);
        }
    }

    internal class DOTweenComponent : MonoBehaviour
    {
        internal readonly List<Tween> tweens = new List<Tween>();

        private void Update()
        {
            foreach (Tween tween in tweens.ToArray())
            {
                if (tween.isKilled || !tween.isPlaying)
                    continue;
                try
                {
                    tween.Advance(tween.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>A tween of a T1 value towards a T2 end value.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal DOGetter<T1> getter;
        internal DOSetter<T1> setter;
        internal T1 startValue;
        internal T2 endValue;
        internal Func<T1, T2, float, T1> interpolate;

        internal TweenerCore() { }

        internal override void Startup()
        {
            startValue = getter();
        }

        internal override void Apply(float progress)
        {
            setter(interpolate(startValue, endValue, progress));
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions { }
    public struct FloatOptions { }
    public struct VectorOptions { }
    public struct ColorOptions { }
    public struct StringOptions { }
    public struct QuaternionOptions { }
    public struct PathOptions { }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    /// <summary>The way points of a DOPath tween; the tween starts from where the target is.</summary>
    public class Path
    {
        internal readonly Vector3[] wps;

        internal Path(Vector3[] wps) { this.wps = wps; }

        /// <summary>The point at a progress along the way points, each leg taking equal time, drawn straight.</summary>
        internal Vector3 Evaluate(Vector3 start, float progress)
        {
            if (wps.Length == 0)
                return start;
            // DOTween itself moves along a path at a steady speed, giving longer legs more time,
            // and curves CatmullRom paths through the points.
            float legs = progress * wps.Length;
            int leg = Mathf.Clamp((int)legs, 0, wps.Length - 1);
            Vector3 from = leg == 0 ? start : wps[leg - 1];
            return from + (wps[leg] - from) * (legs - leg);
        }
    }
}
