/*
 * Plays enemy animations on a UI Image as a looping showcase, writing animation curves into shader
 * properties. Init collects the enemy's buff, attack, get-hit and death animations and starts
 * LoopAnimations, which alternates idle with each of them in turn. Each PlayAnimation sets the
 * current animation and waits. Update samples its curves into a private material copy and marks it
 * finished at progress 1. Every sampled frame also resizes and re-pivots the Image to the current
 * sprite.
 */
using System.Collections;
using System.Collections.Generic;
using Gameplay.Enemies.Settings;
using static Platforms.Runtime;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(Image))]
    public class AnimatedUICharacter : MonoBehaviour
    {
        private static readonly int Squash = Shader.PropertyToID("_Squash");
        private static readonly int ShearX = Shader.PropertyToID("_ShearX");
        private static readonly int Scale = Shader.PropertyToID("_Scale");
        private static readonly int ScaleX = Shader.PropertyToID("_ScaleX");
        private static readonly int ScaleY = Shader.PropertyToID("_ScaleY");
        private static readonly int TargetColor = Shader.PropertyToID("_TargetColor");
        private static readonly int ColorLerp = Shader.PropertyToID("_ColorLerp");
        private static readonly int AlphaMultiply = Shader.PropertyToID("_AlphaMultiply");
        private static readonly int OffsetX = Shader.PropertyToID("_OffsetX");
        private static readonly int OffsetY = Shader.PropertyToID("_OffsetY");

        private CharacterAnimation _defaultAnimation;

        internal Image Renderer;

        private CharacterAnimation _currentAnimation;
        private Material _material;

        private float _animationTimer;
        private float _animationProgress;

        private bool _animationFinished;

        /// <summary>
        /// The fixed showcase order, set only by Init. LoopAnimations stops once this is null or
        /// the object is inactive.
        /// </summary>
        List<CharacterAnimation> _animationList;

        public void Awake()
        {
            Renderer = GetComponent<Image>();
        }

        public void Init(EnemySetting enemy)
        {
            if (Renderer == null)
            {
                Renderer = GetComponent<Image>();
            }

            _animationList = new List<CharacterAnimation>();
            _animationList.Add(enemy.GetAnimation(EAnimation.Buff));
            _animationList.Add(enemy.GetAnimation(EAnimation.Attack));
            _animationList.Add(enemy.GetAnimation(EAnimation.GetHit));
            _animationList.Add(enemy.GetAnimation(EAnimation.Death));

            _defaultAnimation = enemy.GetAnimation(EAnimation.Idle);
            // A fresh copy is made so this character's property writes leave the shared
            // Configuration.EnemyMaterial unchanged.
            Renderer.material = new Material(Configuration.EnemyMaterial);
            _material = Renderer.material;

            StartCoroutine(LoopAnimations());
        }

        private IEnumerator LoopAnimations()
        {
            // The condition is tested only after a full pass. One cycle plays idle, buff, idle,
            // attack, idle, get-hit, idle, death, and only then is the condition checked again.
            while (gameObject.activeInHierarchy && _animationList != null)
            {
                foreach (var anim in _animationList)
                {
                    // Unity runs a yielded nested IEnumerator to completion before continuing, so
                    // each animation plays in full.
                    yield return PlayAnimation(_defaultAnimation);
                    yield return PlayAnimation(anim);
                }
            }
        }

        private IEnumerator PlayAnimation(CharacterAnimation anim)
        {
            _currentAnimation = anim;
            _animationTimer = 0f;
            _animationFinished = false;

            while (!_animationFinished)
            {
                yield return true;
            }

            _animationTimer = 0f;
            _currentAnimation = _defaultAnimation;
        }

        public void Update()
        {
            HandleAnimations();
        }

        private void HandleAnimations()
        {
            _animationProgress = UpdateAnimation(_currentAnimation, _animationTimer);
            _animationTimer += Time.unscaledDeltaTime;
            if (_animationProgress >= 1)
            {
                // Progress is clamped, so an animation ends on the first frame whose elapsed time
                // reaches its duration. The timer is reset here and again in PlayAnimation.
                _animationTimer = 0;
                _animationFinished = true;
            }
        }

        private float UpdateAnimation(CharacterAnimation currentAnimation, float time)
        {
            var currentAnimationProgress = time / currentAnimation.AnimationSetting.GetDuration();
            currentAnimationProgress = Mathf.Clamp01(currentAnimationProgress);

            Sprite sprite = currentAnimation.EnemySprite;
            // An animation without a sprite reuses the idle sprite, so only its shader curves
            // differ.
            if (sprite == null)
            {
                sprite = _defaultAnimation.EnemySprite;
            }

            Renderer.sprite = sprite;
            Renderer.preserveAspect = true;
            // Sprite.pivot is in pixels, so dividing by the rect size gives the normalized pivot
            // the RectTransform expects. For example, a 64x32 sprite with pivot (32, 0) yields
            // (0.5, 0), bottom centre.
            Renderer.rectTransform.pivot = Renderer.sprite.pivot / Renderer.sprite.rect.size;

            // Native size is reapplied every frame because the sprite can change from one
            // animation to the next.
            Renderer.SetNativeSize();

            _material.SetFloat(Squash, currentAnimation.AnimationSetting.AnimCurveSquash.Evaluate(currentAnimationProgress));
            _material.SetFloat(ShearX, currentAnimation.AnimationSetting.AnimCurveShearX.Evaluate(currentAnimationProgress));
            _material.SetFloat(Scale, currentAnimation.AnimationSetting.AnimCurveScale.Evaluate(currentAnimationProgress));
            _material.SetFloat(ScaleX, currentAnimation.AnimationSetting.AnimCurveScaleX.Evaluate(currentAnimationProgress));
            _material.SetFloat(ScaleY, currentAnimation.AnimationSetting.AnimCurveScaleY.Evaluate(currentAnimationProgress));

            _material.SetColor(TargetColor, currentAnimation.AnimationSetting.TargetColor);
            _material.SetFloat(ColorLerp, currentAnimation.AnimationSetting.AnimCurveColorLerp.Evaluate(currentAnimationProgress));
            _material.SetFloat(AlphaMultiply, currentAnimation.AnimationSetting.AnimCurveAlphaMultiply.Evaluate(currentAnimationProgress));
            _material.SetFloat(OffsetX, currentAnimation.AnimationSetting.AnimCurveOffsetX.Evaluate(currentAnimationProgress));
            _material.SetFloat(OffsetY, currentAnimation.AnimationSetting.AnimCurveOffsetY.Evaluate(currentAnimationProgress));

            return currentAnimationProgress;
        }
    }
}
