/*
 * Drives one enemy in combat. Init builds a lookup of every animation, places the intent display
 * and starts the idle animation at a random point. Each frame, Update advances the current
 * animation through HandleAnimations and moves the intent display to follow the sprite.
 * PlayAnimation swaps in another animation, waits until HandleAnimations marks it finished, then
 * falls back to idle. Fight runs the abilities of the current attack in order, with delays, and
 * then advances EnemyData.CurrentAttack. Die and Vanish play their animations, notify the dungeon
 * and schedule destruction, and OnDestroy also removes the separate intent display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Gameplay.Abilities;
using Gameplay.Abilities.StatusEffects;
using Gameplay.Combatants;
using Gameplay.Enemies.Data;
using Gameplay.Enemies.Settings;
using Gameplay.Items.Settings;
using JetBrains.Annotations;
using Platforms;
using static Platforms.Runtime;
using Sirenix.Utilities;
using UI;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Gameplay.Enemies
{
    public class Enemy : Combatant
    {
        /// <summary>
        /// Filled in Init with one entry for every EAnimation value, so lookups such as
        /// _animations[EAnimation.Buff] find a key; the Dictionary indexer throws if a key is
        /// missing.
        /// </summary>
        private Dictionary<EAnimation, CharacterAnimation> _animations = new Dictionary<EAnimation, CharacterAnimation>();
        
        /// <summary>
        /// The as cast yields null when Data is not an EnemyData, so every member below assumes
        /// Init was given an EnemyData.
        /// </summary>
        internal EnemyData EnemyData => Data as EnemyData;
        
        /// <summary>
        /// Added to the sprite's vertical center each frame; Init sets it to half the sprite height
        /// plus 0.5, plus the setting's IntentOffset.
        /// </summary>
        internal Vector3 IntentDisplayOffset;
        internal EnemyIntentDisplay IntentDisplay;

        /// <summary>
        /// The renderer's material instance after the enemy material is assigned; UpdateAnimation
        /// writes its shader parameters into it every frame.
        /// </summary>
        private Material _material;
        
        /// <summary>
        /// Animation state shared by HandleAnimations, which advances it every frame, and
        /// PlayAnimation, which swaps the animation and waits on _animationFinished.
        /// </summary>
        private CharacterAnimation _currentAnimation;
        private float _animationTimer;
        private float _animationProgress;
        private bool _animationFinished;

        public void Init(Dungeon dungeon, EnemyData data)
        {
            base.Init(dungeon, data, data.Setting.DefaultSprite);

            // A shiny enemy receives the configured shiny status effect, registered both on its
            // data and on the health bar.
            if (data.IsShiny)
            {
                StatusEffectData shinyStatus = new StatusEffectData();
                shinyStatus.Init(Configuration.ShinyEnemyEffect, 1, this);
                data.StatusEffects.Add(shinyStatus);
            
                HealthBar.AddStatusEffect(shinyStatus);
            }
            
            Renderer.material = Configuration.EnemyMaterial;

            // The display is parented to the dungeon's health bar parent, not to this enemy. Its
            // position is therefore set by hand every frame, and OnDestroy destroys it explicitly.
            IntentDisplay = Instantiate(dungeon.IntentDisplayPrefab, dungeon.HealthBarParent);
            IntentDisplay.Init(data);

            // Example: a sprite 2 units tall gives (0, 1.5, 0) plus IntentOffset, which is half a
            // unit above the sprite's top edge measured from its center.
            IntentDisplayOffset = new Vector3(0, Renderer.bounds.size.y / 2 + 0.5f) + data.Setting.IntentOffset;
            
            UpdateIntentDisplayPosition();

            // This has to come after the material assignment above, so the cached material is the
            // one the renderer actually uses.
            _material = Renderer.material;
            _currentAnimation = data.Setting.GetAnimation(EAnimation.Idle, data.IsShiny);
            // Enemies spawned together start their idle loop at different phases because each gets
            // a random point within its duration.
            _animationTimer = Random.Range(0f, _currentAnimation.AnimationSetting.GetDuration());
            _animationProgress = 0;

            // The dictionary is recreated so a second Init call does not throw on duplicate keys
            // in Add.
            _animations = new Dictionary<EAnimation, CharacterAnimation>();

            foreach (EAnimation enemyAnimationEnum in Enum.GetValues(typeof(EAnimation)).Cast<EAnimation>())
            {
                _animations.Add(enemyAnimationEnum, data.Setting.GetAnimation(enemyAnimationEnum, data.IsShiny));
            }
        }

        private void UpdateIntentDisplayPosition()
        {
            // Keeps the transform's x and z but takes y from the renderer's bounds center instead
            // of the transform.
            var position = transform.position;
            position.y = Renderer.bounds.center.y;
            position += IntentDisplayOffset;
            IntentDisplay.transform.position = position;
        }

        protected override void Update()
        {
            base.Update();
            HandleAnimations();
            UpdateIntentDisplayPosition();
            
            // While the dungeon highlights a combatant, every other enemy's intent display fades
            // to 0.1 alpha. The highlighted enemy stays at full opacity, and so do all enemies
            // when nothing is highlighted.
            if (Dungeon.HighlightedCombatant != this && Dungeon.ShouldHighlightCombatant)
            {
                IntentDisplay.Alpha = 0.1f;
            }
            else
            {
                IntentDisplay.Alpha = 1;
            }
        }

        public void UpdateIntent()
        {
            IntentDisplay.UpdateIntent(true);
        }

        /// <summary>
        /// One enemy turn. Every ability of the current attack runs, and abilities with Repeat set
        /// run RepetitionCount times. Health is checked before each ability and each repetition,
        /// and again after the use and its OnAbilityUse effects; the turn stops early once health
        /// reaches zero. With no current attack nothing happens and CurrentAttack is not changed.
        /// </summary>
        public IEnumerator Fight(System.Random rng)
        {
            EnemyAttack attack = EnemyData.GetCurrentAttack();

            if (attack != null)
            {
                // Do delay between attacks
                float delay = Configuration.GetCombatDelay * 0.5f;

                if (attack.EnemyAbilities.Count <= 1)
                {
                    // A single-ability attack waits the full combat delay, and longer attacks
                    // start from half of it. The animation length below can raise either value.
                    delay = Configuration.GetCombatDelay;
                }

                int count = 0;

                // Total number of uses, used to skip the wait after the last one. Example: one
                // ability without Repeat plus one with Repeat and RepetitionCount 3 gives 1 + 3 =
                // 4.
                int maxAbilities = attack.EnemyAbilities.Sum(e => e.Repeat ? e.RepetitionCount : 1);
                
                foreach (EnemyAbility ea in attack.EnemyAbilities)
                {
                    if (Data.Health <= 0)
                    {
                        break;
                    }

                    int repetitions = 1;

                    if (ea.Repeat)
                    {
                        repetitions = ea.RepetitionCount;
                    }

                    for (var i = 0; i < repetitions; i++)
                    {
                        if (Data.Health <= 0)
                        {
                            break;
                        }
                        
                        float scale = 1;

                        if (ea.ApplyScaling)
                        {
                            scale = Game.Instance.CalculateEnemyAttackScaleMultiplier(EnemyData.Setting);
                        }

                        Ability a = ea.Ability;
                        // Buff is the default. HasAttackAnimation switches to Attack, and
                        // OverrideAnimation then switches to the ability's own Animation.
                        // OverrideAnimation set on its own has no effect.
                        CharacterAnimation animation = _animations[EAnimation.Buff];

                        if (ea.HasAttackAnimation)
                        {
                            animation = _animations[EAnimation.Attack];

                            if (ea.OverrideAnimation)
                            {
                                animation = ea.Animation;
                            }
                        }

                        a.PlaySoundEffect(this);

                        // Only ea.Animation can be null here. In that case no animation plays and
                        // the wait after this use is skipped.
                        if (animation != null)
                        {
                            delay = Mathf.Max(delay, animation.AnimationSetting.GetDuration());
                            // Runs as a separate coroutine, so the ability executes while the
                            // animation plays.
                            StartCoroutine(PlayAnimation(animation));
                        }
                        
                        Dungeon.ResetLastAttack();
                        float attackStartTime = Time.time;
                        
                        // Execute attack
                        yield return a.Use(this, Data.BaseValues, GetEnemies(), GetFriends(), null, null, rng, scale);
                        
                        // Status effects with the OnAbilityUse trigger run after every single use,
                        // including each repetition.
                        yield return ExecuteStatusEffects(AbilityTriggerType.OnAbilityUse, rng);
                        
                        if (Data.Health <= 0)
                        {
                            break;
                        }

                        IntentDisplay.ProceedToNextAttack();

                        count++;
                        
                        // Time spent inside Use counts toward the wait. Example: a delay of 1.0 s
                        // with a Use that took 0.3 s waits 0.7 s, and a Use longer than the delay
                        // waits 0.01 s. The reduced value carries over as the starting delay for
                        // the next use.
                        if (animation != null && count < maxAbilities)
                        {
                            float attackDuration = Time.time - attackStartTime;
                            delay = Mathf.Max(0.01f, delay - attackDuration);
                            yield return new WaitForSeconds(delay);
                        }
                    }
                }

                // The index advances even if the enemy died mid-attack. Past the last attack,
                // OnlyExecuteOnce sets it to -1; otherwise it wraps to LoopPoint, capped at the
                // last index. Example: with 4 attacks and LoopPoint 1 the order is 0,1,2,3,1,2,3;
                // a LoopPoint of 9 clamps to 3.
                EnemyData.CurrentAttack++;
                
                if (EnemyData.CurrentAttack >= EnemyData.Setting.Attacks.Count)
                {
                    if (EnemyData.Setting.OnlyExecuteOnce)
                    {
                        EnemyData.CurrentAttack = -1;
                    }
                    else
                    {
                        EnemyData.CurrentAttack = Mathf.Min(EnemyData.Setting.LoopPoint, EnemyData.Setting.Attacks.Count - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Samples the animation at the current timer before advancing it, so the first frame after
        /// a reset renders progress 0. At progress 1 the timer wraps to 0, which makes idle loop,
        /// and the flag releases a waiting PlayAnimation.
        /// </summary>
        public void HandleAnimations()
        {
            _animationProgress = _currentAnimation.UpdateAnimation(_animationTimer, _material, Renderer, EnemyData.Setting.DefaultSprite, EnemyData.IsShiny);
            _animationTimer += Time.deltaTime;

            if (_animationProgress >= 1)
            {
                _animationTimer = 0;
                _animationFinished = true;
            }
        }

        public IEnumerator PlayAnimation(EAnimation animType)
        {
            CharacterAnimation anim = _animations[animType];
            
            yield return PlayAnimation(anim);
        }
        
        /// <summary>
        /// Resets the timer and then yields each frame until HandleAnimations reports progress 1,
        /// before returning to idle. If another PlayAnimation starts in the meantime, it replaces
        /// the animation and clears the flag. Both coroutines then end together when the newer
        /// animation finishes.
        /// </summary>
        public IEnumerator PlayAnimation(CharacterAnimation anim)
        {
            this._currentAnimation = anim;
            _animationTimer = 0;
            _animationFinished = false;

            while (!_animationFinished)
            {
                yield return true;
            }

            _animationTimer = 0;
            _currentAnimation = _animations[EAnimation.Idle];
        }

        /// <summary>
        /// Starts the get-hit animation without waiting for it and returns its length in seconds.
        /// </summary>
        protected override float PlayGetHitEffect()
        {
            CharacterAnimation anim = _animations[EAnimation.GetHit];
            StartCoroutine(PlayAnimation(anim));
            return anim.AnimationSetting.GetDuration();
        }

        /// <summary>
        /// Removal and the death animation start at once. The object is destroyed after the
        /// animation's full length, or after the coin reward and progress updates if those end later;
        /// they start halfway through.
        /// </summary>
        public override IEnumerator Die()
        {
            Game.Instance.Data.Statistics.SetStat(Statistics.EStatisticType.EnemiesKilled, 1);
            
            StartCoroutine(PlayAnimation(_animations[EAnimation.Death]));
            Dungeon.OnEnemyDied(this);

            float duration = _animations[EAnimation.Death].AnimationSetting.GetDuration();
            // The absolute time at which the death animation ends; the final Destroy waits only
            // for whatever part of it remains.
            float destroyTime = Time.time + duration;
            yield return new WaitForSeconds(duration / 2);
            
            // Award player with coins
            double coinValue = CalculateKillReward();
            // The reward is scaled and rounded up. Example: a Hard enemy (5) with a multiplier of
            // 1.3 gives ceil(6.5) = 7. The number display receives the same value cast to int.
            coinValue = Math.Ceiling(coinValue * Game.Instance.Data.CurrencyMultiplier);

            yield return Game.Instance.AddCurrencyWaitForAnimation(Configuration.MainCurrency, coinValue);
            Game.Instance.Dungeon.NumberDisplay.ShowCurrency(transform.position, Configuration.MainCurrency, (int)coinValue);
            
            if (EnemyData.IsShiny)
            {
                ProgressData.UnlockShiny(EnemyData.Setting);
            }
            
            ProgressData.IncreaseEncounterCount(EnemyData.Setting);
            // If the currency animation ran past the death animation, destroyTime has already
            // passed and the delay is 0.
            Destroy(gameObject, Mathf.Max(0f, destroyTime - Time.time));
        }

        /// <summary>
        /// Same as Die but without rewards or progress. The dungeon is told at once, the coroutine
        /// returns after half the vanish length, and the object is destroyed after the other half.
        /// </summary>
        public override IEnumerator Vanish()
        {
            CharacterAnimation anim = _animations[EAnimation.Vanish];
            StartCoroutine(PlayAnimation(anim));
            Dungeon.OnEnemyDied(this);
            
            float duration = anim.AnimationSetting.GetDuration();
            yield return new WaitForSeconds(duration / 2);
            Destroy(gameObject, duration / 2);
        }

        /// <summary>
        /// Returns the dungeon's enemies in reverse list order, including this one if it is in
        /// Dungeon.Enemies. The list is empty when Enemies is null or empty.
        /// </summary>
        public override List<Combatant> GetFriends()
        {
            List<Combatant> friends = new List<Combatant>();

            if (Dungeon.Enemies != null && Dungeon.Enemies.Count > 0)
            {
                for (int i = Dungeon.Enemies.Count - 1; i >= 0; i--)
                {
                    Enemy f = Dungeon.Enemies[i];
                    friends.Add(f);
                }
            }

            return friends;
        }

        /// <summary>
        /// The opponents are the pets in reverse list order, with the fighter always added last.
        /// </summary>
        public override List<Combatant> GetEnemies()
        {
            List<Combatant> combatants = new List<Combatant>();
            
            for (int i = Dungeon.Pets.Count - 1; i >= 0; i--)
            {
                Pets.Pet p = Dungeon.Pets[i];
                combatants.Add(p);
            }
            
            combatants.Add(Dungeon.Fighter);

            return combatants;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The null check covers destruction before Init created the display.
            if (IntentDisplay != null)
            {
                Destroy(IntentDisplay.gameObject);
            }
        }

        /// <summary>
        /// The title is the setting's translated name. The description is the first intent's text,
        /// or empty when GetAllIntents yields nothing.
        /// </summary>
        protected override void GetTooltip(out string title, out string description)
        {
            title = EnemyData.Setting.Name.ToString();
            description = "";
            
            EnemyIntent intent = EnemyData.GetAllIntents().FirstOrDefault();

            if (intent != null)
            {
                description = intent.Description;
            }
        }

        /// <summary>
        /// A custom CoinReward overrides the difficulty table, and a difficulty not listed falls
        /// back to 1. Die applies the currency multiplier afterwards.
        /// </summary>
        public float CalculateKillReward()
        {
            if (EnemyData.Setting.CustomCoinReward)
            {
                return EnemyData.Setting.CoinReward;
            }

            switch (EnemyData.Setting.Difficulty)
            {
                case EEnemyDifficulty.Easy:
                    return 1;
                case EEnemyDifficulty.Medium:
                    return 3;
                case EEnemyDifficulty.Hard:
                    return 5;
                
                case EEnemyDifficulty.EasyBoss:
                    return 5;
                case EEnemyDifficulty.MediumBoss:
                    return 10;
                case EEnemyDifficulty.HardBoss:
                    return 15;
            }

            return 1;
        }
    }
}
