// Stand-in for the tweening plug-in's shortcuts (DG.Tweening): DO* extension methods on engine components.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static readonly Random _random = new Random();

        private static float Lerp(float a, float b, float t) => a + (b - a) * t;

        private static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));

        private static Color Lerp(Color a, Color b, float t) => new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));

        private static Color WithAlpha(Color c, float a) => new Color(c.r, c.g, c.b, a);

        public static TweenerCore<Vector3, Vector3, NoOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Make(target, () => target.localScale, v => target.localScale = v, (s, t) => Lerp(s, endValue, t), duration);
        }

        public static TweenerCore<Vector3, Vector3, NoOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            // The snapping argument is ignored here, as it is in DOLocalMove, DOLocalMoveX and
            // DOShakePosition; in DOTween, true rounds the tweened values to whole numbers.
            return DOTween.Make(target, () => target.position, v => target.position = v, (s, t) => Lerp(s, endValue, t), duration);
        }

        public static TweenerCore<Vector3, Vector3, NoOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.Make(target, () => target.localPosition, v => target.localPosition = v, (s, t) => Lerp(s, endValue, t), duration);
        }

        /// <summary>Moves only x; y and z stay as other code sets them.</summary>
        public static TweenerCore<Vector3, Vector3, NoOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Make(target, () => target.localPosition, v => target.localPosition = new Vector3(v.x, target.localPosition.y, target.localPosition.z), (s, t) => new Vector3(Lerp(s.x, endValue, t), s.y, s.z), duration);
        }

        /// <summary>Fast: the shortest way round to the end rotation.</summary>
        public static TweenerCore<Quaternion, Vector3, NoOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Quaternion end = Quaternion.Euler(endValue);
            return DOTween.Make<Quaternion, Vector3>(target, () => target.rotation, q => target.rotation = q, (s, t) => Quaternion.Slerp(s, end, t), duration);
        }

        /// <summary>Turns the body through every degree from its angle to endValue, by MoveRotation.</summary>
        public static TweenerCore<float, float, NoOptions> DORotate(this Rigidbody2D target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.rotation, target.MoveRotation, (s, t) => Lerp(s, endValue, t), duration);
        }

        /// <summary>
        /// Shakes the local position through vibrato * duration points, alternating in direction (turned
        /// at random by up to randomness degrees about z) and fading out, then back to the start.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            int count = Math.Max(2, (int)(vibrato * duration));
            Vector3[] points = new Vector3[count + 1];
            for (int i = 1; i < count; i++)
            {
                float angle = ((i % 2 == 0 ? 180f : 0f) + (float)(_random.NextDouble() * 2 - 1) * randomness) * MathF.PI / 180f;
                float scale = fadeOut ? (count - i) / (float)count : 1f;
                points[i] = new Vector3((strength.x * MathF.Cos(angle) - strength.y * MathF.Sin(angle)) * scale, (strength.x * MathF.Sin(angle) + strength.y * MathF.Cos(angle)) * scale, strength.z * scale);
            }
            Func<Vector3, float, Vector3> shake = (s, t) =>
            {
                float p = t * count;
                int i = Math.Min((int)p, count - 1);
                return s + Lerp(points[i], points[i + 1], p - i);
            };
            return DOTween.Make(target, () => target.localPosition, v => target.localPosition = v, shake, duration).SetEase(Ease.Linear);
        }

        public static TweenerCore<Color, Color, NoOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.Make(target, () => target.color, c => target.color = c, (s, t) => Lerp(s, endValue, t), duration);
        }

        public static TweenerCore<Color, Color, NoOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.color, c => target.color = WithAlpha(target.color, c.a), (s, t) => WithAlpha(s, Lerp(s.a, endValue, t)), duration);
        }

        public static TweenerCore<Color, Color, NoOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.color, c => target.color = WithAlpha(target.color, c.a), (s, t) => WithAlpha(s, Lerp(s.a, endValue, t)), duration);
        }

        public static TweenerCore<float, float, NoOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.alpha, a => target.alpha = a, (s, t) => Lerp(s, endValue, t), duration);
        }

        public static TweenerCore<float, float, NoOptions> DOFade(this AudioSource target, float endValue, float duration)
        {
            return DOTween.Make(target, () => target.volume, v => target.volume = v, (s, t) => Lerp(s, endValue, t), duration);
        }

        /// <summary>Kills the tweens on this target; with complete, each first jumps to its end.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
