// Stand-in for the tweening plug-in (DG.Tweening): tweens that interpolate over the simulated time, driven by DOTween.ManualUpdate.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        /// <summary>
        /// Unlike DOTween's Ease, this enum has no Flash, InFlash, OutFlash or InOutFlash values.
        /// </summary>
        InBounce, OutBounce, InOutBounce,
    }

    public enum RotateMode
    {
        /// <summary>
        /// Fast is the only mode in this stub; DOTween's RotateMode also has FastBeyond360,
        /// WorldAxisAdd and LocalAxisAdd.
        /// </summary>
        Fast,
    }

    /// <summary>A running tween: its value is set from the start value (read when it first updates) by the eased progress.</summary>
    public abstract class Tween
    {
        internal object Target;
        internal float Duration;
        internal float Elapsed;
        internal Ease EaseType = Ease.OutQuad;
        internal bool IsIndependentUpdate;
        internal bool Started;
        internal bool Active = true;

        internal abstract void Startup();

        internal abstract void Apply(float easedProgress);

        internal void Update(float deltaTime)
        {
            if (Target is UnityEngine.Object o && o == null)
            {
                Active = false;
                return;
            }
            if (!Started)
            {
                Started = true;
                Startup();
            }
            Elapsed += deltaTime;
            float t = Duration <= 0 ? 1 : Math.Min(1, Elapsed / Duration);
            Apply(Easing.Evaluate(EaseType, t));
            if (t >= 1)
            {
                Active = false;
            }
        }

        internal void Kill(bool complete)
        {
            if (Active && complete)
            {
                Elapsed = Duration;
                Update(0);
            }
            Active = false;
        }
    }

    public abstract class Tweener : Tween
    {
    }

    /// <summary>Waits while the tween is alive and not complete.</summary>
    public sealed class TweenCompletionWaiter : CustomYieldInstruction
    {
        private readonly Tween _tween;

        internal TweenCompletionWaiter(Tween tween)
        {
            _tween = tween;
        }

        public override bool keepWaiting => _tween.Active;
    }

    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();

        /// <summary>Kills every tween whose target is targetOrId; with complete, each first jumps to its end.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            // Only tweens whose target is this exact object are killed here; DOTween's Kill also
            // matches tweens by id, which this stub does not keep.
            int killed = 0;
            foreach (Tween tween in _tweens.ToArray())
            {
                if (tween.Active && ReferenceEquals(tween.Target, targetOrId))
                {
                    tween.Kill(complete);
                    killed++;
                }
            }
            return killed;
        }

        /// <summary>Contract hook: the core loop calls this once a frame after coroutines.</summary>
        public static void ManualUpdate(float deltaTime, float unscaledDeltaTime)
        {
            // Every active tween is advanced here, whatever its update type; DOTween's
            // ManualUpdate advances only tweens set to the manual update type.
            foreach (Tween tween in _tweens.ToArray())
            {
                if (tween.Active)
                {
                    tween.Update(tween.IsIndependentUpdate ? unscaledDeltaTime : deltaTime);
                }
            }
            _tweens.RemoveAll(t => !t.Active);
        }

        internal static TweenerCore<T1, T2, NoOptions> Make<T1, T2>(object target, Func<T1> getter, Action<T1> setter, Func<T1, float, T1> interpolate, float duration)
        {
            TweenerCore<T1, T2, NoOptions> tween = new TweenerCore<T1, T2, NoOptions>(getter, setter, interpolate)
            {
                Target = target,
                Duration = duration,
            };
            _tweens.Add(tween);
            return tween;
        }

        internal static TweenerCore<T, T, NoOptions> Make<T>(object target, Func<T> getter, Action<T> setter, Func<T, float, T> interpolate, float duration)
        {
            return Make<T, T>(target, getter, setter, interpolate, duration);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.EaseType = ease;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.IsIndependentUpdate = isIndependentUpdate;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new TweenCompletionWaiter(t);

        public static void Kill(this Tween t, bool complete = false) => t.Kill(complete);
    }

    /// <summary>Robert Penner's easing equations: each family's "in" curve, mirrored for out and in-out.</summary>
    internal static class Easing
    {
        internal static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Unset)
            {
                ease = Ease.OutQuad;
            }
            if (ease == Ease.Linear)
            {
                return t;
            }
            int family = ((int)ease - 2) / 3;
            switch (((int)ease - 2) % 3)
            {
                case 0:
                    return In(family, t);
                case 1:
                    return 1 - In(family, 1 - t);
                default:
                    return t < 0.5f ? In(family, 2 * t) / 2 : 1 - In(family, 2 - 2 * t) / 2;
            }
        }

        private static float In(int family, float t)
        {
            switch (family)
            {
                case 0:
                    return 1 - MathF.Cos(t * MathF.PI / 2);
                case 1:
                case 2:
                case 3:
                case 4:
                    return MathF.Pow(t, family + 1);
                case 5:
                    return t <= 0 ? 0 : MathF.Pow(2, 10 * (t - 1));
                case 6:
                    return 1 - MathF.Sqrt(1 - t * t);
                case 7:
                    return t <= 0 || t >= 1 ? t : -MathF.Pow(2, 10 * (t - 1)) * MathF.Sin((t - 1.075f) * 2 * MathF.PI / 0.3f);
                case 8:
                    return t * t * (2.70158f * t - 1.70158f);
                default:
                    return 1 - OutBounce(1 - t);
            }
        }

        private static float OutBounce(float t)
        {
            if (t < 1 / 2.75f)
            {
                return 7.5625f * t * t;
            }
            if (t < 2 / 2.75f)
            {
                return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
            }
            return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
        }
    }
}

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        private readonly Func<T1> _getter;
        private readonly Action<T1> _setter;
        private readonly Func<T1, float, T1> _interpolate;
        private T1 _start;

        internal TweenerCore(Func<T1> getter, Action<T1> setter, Func<T1, float, T1> interpolate)
        {
            _getter = getter;
            _setter = setter;
            _interpolate = interpolate;
        }

        internal override void Startup() => _start = _getter();

        internal override void Apply(float easedProgress) => _setter(_interpolate(_start, easedProgress));
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions
    {
    }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    public struct ControlPoint
    {
    }
}
