// Stand-in for DOTween (DG.Tweening): delayed calls and anchored-position tweens driven by the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutBounce }

    public class Tween
    {
        internal float duration, elapsed;
        /// <summary>
        /// Default ease here is Linear; DOTween's default is OutQuad.
        /// </summary>
        internal Ease ease = Ease.Linear;
        internal TweenCallback onComplete;
        internal bool killed;

        internal Tween(float duration)
        {
            this.duration = duration;
            TweenRunner.active.Add(this);
        }

        internal virtual void Apply(float t) { }

        public void Kill()
        {
            killed = true;
            TweenRunner.active.Remove(this);
        }
    }

    public class Tweener : Tween
    {
        readonly RectTransform target;
        Vector2 from, to;

        internal Tweener(RectTransform target, Vector2 endValue, float duration) : base(duration)
        {
            this.target = target;
            from = target.anchoredPosition;
            to = endValue;
        }

        internal void Reverse()
        {
            Vector2 start = to;
            to = from;
            from = start;
            target.anchoredPosition = from;
        }

        internal override void Apply(float t)
        {
            if (target == null) { Kill(); return; }
            target.anchoredPosition = from + (to - from) * TweenRunner.Evaluate(ease, t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Tweener From(this Tweener t) { t.Reverse(); return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            // The snapping argument is ignored in this stub.
            return new Tweener(target, endValue, duration);
        }
    }

    public static class DOVirtual
    {
        /// <summary>
        /// ignoreTimeScale is ignored; the delay counts whatever time Step is given.
        /// </summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Tween t = new Tween(delay);
            t.onComplete = callback;
            return t;
        }
    }

    public static class TweenRunner
    {
        internal static readonly List<Tween> active = new List<Tween>();

        public static void Step(float dt)
        {
            // Tweens advance only when Step is called, whereas DOTween updates them itself every
            // frame.
            foreach (Tween t in active.ToArray())
            {
                if (t.killed) continue;
                t.elapsed += dt;
                float p = t.duration <= 0 ? 1f : Math.Min(1f, t.elapsed / t.duration);
                t.Apply(p);
                if (t.killed || p < 1f) continue;
                t.Kill();
                if (t.onComplete != null) t.onComplete();
            }
        }

        public static void Clear()
        {
            foreach (Tween t in active) t.killed = true;
            active.Clear();
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f;
                    return 7.5625f * t * t + 0.984375f;
                default: return t;
            }
        }
    }
}
