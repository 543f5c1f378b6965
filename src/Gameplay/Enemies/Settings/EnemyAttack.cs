/*
 * Serializable data for enemy turns. An EnemyAttack is an ordered list of EnemyAbility entries
 * that Enemy.Fight runs in sequence; each entry wraps an Ability with flags for scaling,
 * repetition and which animation to play. CharacterAnimation pairs an optional sprite with an
 * animation setting and turns elapsed time into clamped progress, which drives the shader
 * parameters on the enemy's material.
 */
using System;
using System.Collections.Generic;
using Gameplay.Abilities;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Gameplay.Enemies.Settings
{
    [Serializable]
    public class EnemyAttack
    {
        public string AttackName;
        
        public List<EnemyAbility> EnemyAbilities = new List<EnemyAbility>();
    }

    [Serializable]
    public class EnemyAbility
    {
        public bool HideIntent;
        /// <summary>
        /// When true, Fight scales the ability by the game's enemy attack multiplier for this
        /// enemy's setting; when false the scale is 1.
        /// </summary>
        public bool ApplyScaling = true;
        /// <summary>
        /// Only takes effect together with HasAttackAnimation, in which case Fight plays Animation
        /// instead of the enemy's Attack animation.
        /// </summary>
        public bool OverrideAnimation;
        public CharacterAnimation Animation;
        
        /// <summary>
        /// Loads values serialized under the name HasAnimation. When false, Fight plays the Buff
        /// animation.
        /// </summary>
        [FormerlySerializedAs("HasAnimation")]
        public bool HasAttackAnimation = true;
        
        public bool Repeat;
        /// <summary>
        /// Only read when Repeat is set. With Repeat set, a count of zero or less skips the ability
        /// entirely.
        /// </summary>
        public int RepetitionCount;
        public Ability Ability = new Ability();
    }

    [Serializable]
    public class CharacterAnimation
    {
        public Sprite EnemySprite;
        public CharacterAnimationSetting AnimationSetting;

        /// <summary>
        /// Progress is time divided by duration, clamped to 0..1. Example: 0.3 s into a 0.6 s
        /// animation gives 0.5, and 0.9 s gives 1, which HandleAnimations treats as finished. The
        /// sprite falls back to defaultSprite when this animation has none.
        /// </summary>
        public float UpdateAnimation(float time, Material material, SpriteRenderer renderer, Sprite defaultSprite, bool shiny = false)
        {
            float animationProgress = time / AnimationSetting.GetDuration();
            
            // Clamp times
            animationProgress = Mathf.Clamp01(animationProgress);
            
            if (EnemySprite != null)
            {
                renderer.sprite = EnemySprite;
            }
            else
            {
                renderer.sprite = defaultSprite;
            }

            // Shine is fully on or fully off. The shiny flag is passed in by the caller rather
            // than stored on the animation.
            material.SetFloat("_ShineLerp", shiny ? 1 : 0);
            material.SetFloat("_Timer", Time.unscaledTime);
            material.SetFloat("_Squash", AnimationSetting.AnimCurveSquash.Evaluate(animationProgress));
            material.SetFloat("_ShearX", AnimationSetting.AnimCurveShearX.Evaluate(animationProgress));
            material.SetFloat("_Scale", AnimationSetting.AnimCurveScale.Evaluate(animationProgress));
            material.SetFloat("_ScaleX", AnimationSetting.AnimCurveScaleX.Evaluate(animationProgress));
            material.SetFloat("_ScaleY", AnimationSetting.AnimCurveScaleY.Evaluate(animationProgress));
            material.SetColor("_TargetColor", AnimationSetting.TargetColor);
            material.SetFloat("_ColorLerp", AnimationSetting.AnimCurveColorLerp.Evaluate(animationProgress));
            material.SetFloat("_AlphaMultiply", AnimationSetting.AnimCurveAlphaMultiply.Evaluate(animationProgress));
            material.SetFloat("_OffsetX", AnimationSetting.AnimCurveOffsetX.Evaluate(animationProgress));
            material.SetFloat("_OffsetY", AnimationSetting.AnimCurveOffsetY.Evaluate(animationProgress));

            return animationProgress;
        }
    }
}
