/*
 * Animates a SpriteRenderer by writing animation curve values into shader properties each frame
 * rather than swapping sprite frames. Each Init overload picks a default idle animation for a
 * fighter skin, an enemy or an NPC, puts Configuration.EnemyMaterial on the renderer and starts
 * PlayAnimation. PlayAnimation swaps in an animation and waits. Update's HandleAnimations advances
 * a shared timer, samples the curves and sets a finished flag once progress reaches 1.
 * PlayAnimation then restores the idle animation, which repeats from then on. An Init call must
 * come before the first Update, since the current animation and material are otherwise unset.
 */
using System.Collections;
using DG.Tweening;
using Gameplay.Enemies.Settings;
using Gameplay.Fighters.Settings;
using Gameplay.NPCs;
using static Platforms.Runtime;
using UnityEngine;

namespace UI
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class AnimatedCharacter : MonoBehaviour
    {
        /// <summary>
        /// The property IDs are looked up once and shared by all instances, so the per-frame
        /// SetFloat calls need no string lookups.
        /// </summary>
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

        internal SpriteRenderer Renderer;

        private CharacterAnimation _currentAnimation;
        private Material _material;

        private float _animationTimer;
        private float _animationProgress;

        private bool _animationFinished;
        private bool _shiny;

        public void Awake()
        {
            // Init repeats this lookup when Renderer is still null, which covers an Init call made
            // before Awake has run.
            Renderer = GetComponent<SpriteRenderer>();
        }

        public void Init(FighterSetting fighter, SkinSetting skin, CharacterAnimation anim = null)
        {
            if (Renderer == null)
            {
                Renderer = GetComponent<SpriteRenderer>();
            }

            _shiny = false;

            _defaultAnimation = skin.IdleAnimation;
            Renderer.material = Configuration.EnemyMaterial;
            // All property writes go through _material. Reading Renderer.material gives this
            // renderer its own material instance, so other characters using the configured
            // material are not changed.
            _material = Renderer.material;

            // Fades to fully opaque over 0.1 seconds with DOTween. Only the fighter overload does
            // this.
            Renderer.DOFade(1, 0.1f);

            // A fighter starts on the given animation or, if none is given, the skin's attack
            // animation. It falls back to idle when that animation ends.
            StartCoroutine(PlayAnimation(anim ?? skin.AttackAnimation));
        }

        public void Init(EnemySetting enemy, bool shiny = false)
        {
            if (Renderer == null)
            {
                Renderer = GetComponent<SpriteRenderer>();
            }

            // This flag is passed to GetAnimation to pick the shiny variant, and it also drives
            // _ShineLerp in UpdateAnimation.
            _shiny = shiny;

            _defaultAnimation = enemy.GetAnimation(EAnimation.Idle, shiny);
            Renderer.material = Configuration.EnemyMaterial;
            _material = Renderer.material;

            StartCoroutine(PlayAnimation(_defaultAnimation));
        }

        public void Init(NPCSetting npc)
        {
            if (Renderer == null)
            {
                Renderer = GetComponent<SpriteRenderer>();
            }

            _shiny = false;

            _defaultAnimation = npc.IdleAnimation;
            Renderer.material = Configuration.EnemyMaterial;
            _material = Renderer.material;

            StartCoroutine(PlayAnimation(_defaultAnimation));
        }

        public IEnumerator PlayAnimation(CharacterAnimation anim)
        {
            _currentAnimation = anim;
            _animationTimer = 0f;
            _animationFinished = false;

            // HandleAnimations sets _animationFinished. Because the timer and current animation
            // are shared, a second PlayAnimation started during a first one replaces its
            // animation, and both end on the same flag.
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
            // The timer advances after sampling, so an animation's first frame is drawn at
            // progress 0. Unscaled time keeps animations running when Time.timeScale is 0.
            _animationTimer += Time.unscaledDeltaTime;
            // Example: for a 0.5 s animation, a timer of 0.25 gives progress 0.5. A timer of 0.6
            // gives 1.2, clamped to 1, which ends the animation and resets the timer. When idle
            // reaches 1 it simply restarts from 0.
            if (_animationProgress >= 1)
            {
                _animationTimer = 0;
                _animationFinished = true;
            }
        }

        private float UpdateAnimation(CharacterAnimation currentAnimation, float time)
        {
            var currentAnimationProgress = time / currentAnimation.AnimationSetting.GetDuration();
            currentAnimationProgress = Mathf.Clamp01(currentAnimationProgress);

            Renderer.sprite = currentAnimation.EnemySprite;

            _material.SetFloat("_Timer", Time.unscaledTime);
            // _Timer receives the running unscaled clock. _ShineLerp is 1 for shiny enemies and 0
            // otherwise.
            _material.SetFloat("_ShineLerp", _shiny ? 1 : 0);

            _material.SetFloat(Squash, currentAnimation.AnimationSetting.AnimCurveSquash.Evaluate(currentAnimationProgress));
            _material.SetFloat(ShearX, currentAnimation.AnimationSetting.AnimCurveShearX.Evaluate(currentAnimationProgress));
            _material.SetFloat(Scale, currentAnimation.AnimationSetting.AnimCurveScale.Evaluate(currentAnimationProgress));
            _material.SetFloat(ScaleX, currentAnimation.AnimationSetting.AnimCurveScaleX.Evaluate(currentAnimationProgress));
            _material.SetFloat(ScaleY, currentAnimation.AnimationSetting.AnimCurveScaleY.Evaluate(currentAnimationProgress));

            // The sprite and every curve value are rewritten each frame, so the material shows
            // only the current animation at its current progress.
            _material.SetColor(TargetColor, currentAnimation.AnimationSetting.TargetColor);
            _material.SetFloat(ColorLerp, currentAnimation.AnimationSetting.AnimCurveColorLerp.Evaluate(currentAnimationProgress));
            _material.SetFloat(AlphaMultiply, currentAnimation.AnimationSetting.AnimCurveAlphaMultiply.Evaluate(currentAnimationProgress));
            _material.SetFloat(OffsetX, currentAnimation.AnimationSetting.AnimCurveOffsetX.Evaluate(currentAnimationProgress));
            _material.SetFloat(OffsetY, currentAnimation.AnimationSetting.AnimCurveOffsetY.Evaluate(currentAnimationProgress));

            return currentAnimationProgress;
        }
    }
}
