// Stand-in for DOTween (DG.Tweening): value tweens advanced by DOTween.ManualUpdate (stubs/, see README).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InBack, OutBack
    }

    public abstract class Tween
    {
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true, active = true, playing = true;
        internal float duration, elapsed;
        internal TweenCallback onComplete;

        // Advances by dt; returns true once the end is reached.
        internal bool Step(float dt)
        {
            elapsed = Math.Min(elapsed + dt, duration);
            float t = duration > 0 ? elapsed / duration : 1f;
            Apply(Evaluate(ease, t));
            return t >= 1f;
        }

        internal abstract void Apply(float easedT);

        internal void Finish()
        {
            playing = false;
            onComplete?.Invoke();
            if (autoKill) active = false;
        }

        static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.InSine: return 1 - MathF.Cos(t * MathF.PI / 2);
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2);
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1) / 2;
                case Ease.InQuad: return In(t, 2);
                case Ease.OutQuad: return Out(t, 2);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return In(t, 3);
                case Ease.OutCubic: return Out(t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return In(t, 4);
                case Ease.OutQuart: return Out(t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return In(t, 5);
                case Ease.OutQuint: return Out(t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InBack: return t * t * (2.70158f * t - 1.70158f);
                case Ease.OutBack: { float u = t - 1; return 1 + u * u * (2.70158f * u + 1.70158f); }
                default: return t;
            }
        }

        static float In(float t, int p) => MathF.Pow(t, p);
        static float Out(float t, int p) => 1 - MathF.Pow(1 - t, p);
        static float InOut(float t, int p) => t < 0.5f ? MathF.Pow(2, p - 1) * MathF.Pow(t, p) : 1 - MathF.Pow(-2 * t + 2, p) / 2;
    }

    public abstract class Tweener : Tween
    {
    }

    public sealed class Sequence : Tween
    {
        internal override void Apply(float easedT) { }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> s_Tweens = new List<Tween>();

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Add(new TweenerCore<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));

        static T Add<T>(T tween) where T : Tween
        {
            s_Tweens.Add(tween);
            return tween;
        }

        // Host-only: advances every live, playing tween; finished auto-kill tweens are removed.
        public static void ManualUpdate(float deltaTime, float unscaledDeltaTime)
        {
            // Every active, playing tween is advanced by deltaTime and unscaledDeltaTime is
            // ignored, whereas DOTween's ManualUpdate advances only tweens set to
            // UpdateType.Manual and uses the unscaled delta for those updating independently of
            // time scale.
            foreach (var tw in s_Tweens.ToArray())
                if (tw.active && tw.playing && tw.Step(deltaTime)) tw.Finish();
            s_Tweens.RemoveAll(tw => !tw.active);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static bool IsPlaying(this Tween t) => t.active && t.playing;

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!t.active) return;
            if (complete && t.playing)
            {
                t.Step(t.duration);
                t.playing = false;
                t.onComplete?.Invoke();
            }
            t.active = false;
            DOTween.s_Tweens.Remove(t);
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly T endValue;
        T startValue;
        bool started;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        // The start value is read when the tween first advances, as DOTween does.
        internal override void Apply(float easedT)
        {
            if (!started)
            {
                startValue = getter();
                started = true;
            }
            setter(lerp(startValue, endValue, easedT));
        }
    }
}
