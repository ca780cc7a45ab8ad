// Stand-in for DOTween (DG.Tweening): tweens that really run. Each frame (Player.FrameStart) they advance by game time
// (unscaled time after SetUpdate(true)), ease, set their value through a setter, reach the end value and fire OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal float elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled;
        internal bool started;
        internal TweenCallback onComplete;
        internal TweenCallback onUpdate;
        public bool active { get; internal set; } = true;

        public bool IsActive() => active;
        public bool IsComplete() => !active && elapsed >= duration;

        internal abstract void Begin();
        internal abstract void Apply(float t);

        // Advances by dt; returns false when the tween is over.
        internal bool Step(float dt)
        {
            if (!active)
            {
                return false;
            }
            if (target is UnityEngine.Object o && o == null)
            {
                active = false;
                return false;
            }
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f)
                {
                    return true;
                }
                dt = -delay;
                delay = 0f;
            }
            if (!started)
            {
                started = true;
                Begin();
            }
            elapsed = Mathf.Min(elapsed + dt, duration);
            Apply(duration <= 0f ? 1f : EaseMath.Evaluate(ease, elapsed / duration));
            onUpdate?.Invoke();
            if (elapsed >= duration)
            {
                active = false;
                onComplete?.Invoke();
                return false;
            }
            return true;
        }

        internal void Finish()
        {
            if (!active)
            {
                return;
            }
            if (!started)
            {
                started = true;
                Begin();
            }
            elapsed = duration;
            Apply(1f);
            active = false;
            onComplete?.Invoke();
        }
    }

    public abstract class Tweener : Tween
    {
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> getter;
        private readonly Action<T> setter;
        private readonly T endValue;
        private readonly Func<T, T, float, T> lerp;
        private T startValue;

        public ValueTweener(object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            TweenRunner.Add(this);
        }

        internal override void Begin() => startValue = getter();
        internal override void Apply(float t) => setter(lerp(startValue, endValue, t));
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.unscaled = isIndependentUpdate;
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
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null)
            {
                return;
            }
            if (complete)
            {
                t.Finish();
            }
            t.active = false;
        }

        public static void Complete(this Tween t) => t?.Finish();
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return new ValueTweener<Color>(target, () => target.color, c => target.color = c, endValue, duration, Color.LerpUnclamped);
        }
    }

    internal static class TweenRunner
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static bool hooked;

        internal static void Add(Tween t)
        {
            if (!hooked)
            {
                hooked = true;
                Player.FrameStart += Update;
            }
            tweens.Add(t);
        }

        private static void Update()
        {
            var current = tweens.ToArray();
            foreach (var t in current)
            {
                bool alive;
                try
                {
                    alive = t.Step(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    t.active = alive = false;
                    Debug.LogException(e);
                }
                if (!alive)
                {
                    tweens.Remove(t);
                }
            }
        }
    }

    internal static class EaseMath
    {
        private const float C1 = 1.70158f, C2 = C1 * 1.525f, C3 = C1 + 1f;

        internal static float Evaluate(Ease ease, float x)
        {
            const float pi = Mathf.PI;
            switch (ease)
            {
                case Ease.Linear: return x;
                case Ease.InSine: return 1f - Mathf.Cos(x * pi / 2f);
                case Ease.OutSine: return Mathf.Sin(x * pi / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(pi * x) - 1f) / 2f;
                case Ease.InQuad: return x * x;
                case Ease.Unset:
                case Ease.OutQuad: return 1f - (1f - x) * (1f - x);
                case Ease.InOutQuad: return x < 0.5f ? 2f * x * x : 1f - Mathf.Pow(-2f * x + 2f, 2f) / 2f;
                case Ease.InCubic: return x * x * x;
                case Ease.OutCubic: return 1f - Mathf.Pow(1f - x, 3f);
                case Ease.InOutCubic: return x < 0.5f ? 4f * x * x * x : 1f - Mathf.Pow(-2f * x + 2f, 3f) / 2f;
                case Ease.InQuart: return Mathf.Pow(x, 4f);
                case Ease.OutQuart: return 1f - Mathf.Pow(1f - x, 4f);
                case Ease.InOutQuart: return x < 0.5f ? 8f * Mathf.Pow(x, 4f) : 1f - Mathf.Pow(-2f * x + 2f, 4f) / 2f;
                case Ease.InQuint: return Mathf.Pow(x, 5f);
                case Ease.OutQuint: return 1f - Mathf.Pow(1f - x, 5f);
                case Ease.InOutQuint: return x < 0.5f ? 16f * Mathf.Pow(x, 5f) : 1f - Mathf.Pow(-2f * x + 2f, 5f) / 2f;
                case Ease.InExpo: return x <= 0f ? 0f : Mathf.Pow(2f, 10f * x - 10f);
                case Ease.OutExpo: return x >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * x);
                case Ease.InOutExpo:
                    if (x <= 0f || x >= 1f) return x;
                    return x < 0.5f ? Mathf.Pow(2f, 20f * x - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * x + 10f)) / 2f;
                case Ease.InCirc: return 1f - Mathf.Sqrt(1f - x * x);
                case Ease.OutCirc: return Mathf.Sqrt(1f - (x - 1f) * (x - 1f));
                case Ease.InOutCirc:
                    return x < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * x * x)) / 2f : (Mathf.Sqrt(1f - Mathf.Pow(-2f * x + 2f, 2f)) + 1f) / 2f;
                case Ease.InBack: return C3 * x * x * x - C1 * x * x;
                case Ease.OutBack: return 1f + C3 * Mathf.Pow(x - 1f, 3f) + C1 * Mathf.Pow(x - 1f, 2f);
                case Ease.InOutBack:
                    return x < 0.5f
                        ? Mathf.Pow(2f * x, 2f) * ((C2 + 1f) * 2f * x - C2) / 2f
                        : (Mathf.Pow(2f * x - 2f, 2f) * ((C2 + 1f) * (x * 2f - 2f) + C2) + 2f) / 2f;
                case Ease.InElastic:
                    if (x <= 0f || x >= 1f) return x;
                    return -Mathf.Pow(2f, 10f * x - 10f) * Mathf.Sin((x * 10f - 10.75f) * (2f * pi / 3f));
                case Ease.OutElastic:
                    if (x <= 0f || x >= 1f) return x;
                    return Mathf.Pow(2f, -10f * x) * Mathf.Sin((x * 10f - 0.75f) * (2f * pi / 3f)) + 1f;
                case Ease.InOutElastic:
                    if (x <= 0f || x >= 1f) return x;
                    const float c5 = 2f * pi / 4.5f;
                    return x < 0.5f
                        ? -(Mathf.Pow(2f, 20f * x - 10f) * Mathf.Sin((20f * x - 11.125f) * c5)) / 2f
                        : Mathf.Pow(2f, -20f * x + 10f) * Mathf.Sin((20f * x - 11.125f) * c5) / 2f + 1f;
                case Ease.InBounce: return 1f - OutBounce(1f - x);
                case Ease.OutBounce: return OutBounce(x);
                case Ease.InOutBounce: return x < 0.5f ? (1f - OutBounce(1f - 2f * x)) / 2f : (1f + OutBounce(2f * x - 1f)) / 2f;
                case Ease.INTERNAL_Zero: return x >= 1f ? 1f : 0f;
                // Flash, InFlash, OutFlash, InOutFlash and INTERNAL_Custom land here and run
                // linearly, whereas DOTween gives the Flash eases their flashing curve and
                // INTERNAL_Custom a custom curve.
                default: return x;
            }
        }

        private static float OutBounce(float x)
        {
            const float n1 = 7.5625f, d1 = 2.75f;
            if (x < 1f / d1) return n1 * x * x;
            if (x < 2f / d1) return n1 * (x -= 1.5f / d1) * x + 0.75f;
            if (x < 2.5f / d1) return n1 * (x -= 2.25f / d1) * x + 0.9375f;
            return n1 * (x -= 2.625f / d1) * x + 0.984375f;
        }
    }
}
