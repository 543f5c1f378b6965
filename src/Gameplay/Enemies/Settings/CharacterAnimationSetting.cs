/*
 * An animation's duration, target color and curves. CharacterAnimation samples the curves at
 * progress 0 to 1 and writes them to shader parameters.
 */
using UnityEngine;

namespace Gameplay.Enemies.Settings
{
    public class CharacterAnimationSetting : ScriptableObjectGUID
    {
        /// <summary>
        /// Length in seconds. UpdateAnimation divides the elapsed time by it to get progress.
        /// </summary>
        public float NormalDuration;

        public AnimationCurve AnimCurveSquash;
        public AnimationCurve AnimCurveShearX;
        public AnimationCurve AnimCurveScale;
        public AnimationCurve AnimCurveScaleX;
        public AnimationCurve AnimCurveScaleY;
        public Color TargetColor;
        public AnimationCurve AnimCurveColorLerp;
        public AnimationCurve AnimCurveAlphaMultiply;
        public AnimationCurve AnimCurveOffsetX;
        public AnimationCurve AnimCurveOffsetY;
        
        public float GetDuration()
        {
            return NormalDuration;
        }
    }
}
