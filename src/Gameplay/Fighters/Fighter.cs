/*
 * The player-side combatant. It sets up its sprite, material and idle animation, and advances a
 * timer-driven animation every frame. It also runs item use as coroutines. Use rolls a lucky
 * chance, plays an attack or ability animation for each ability, and runs the ability against
 * enemies and friends. Pets that mirror abilities then repeat them, and living enemies refresh
 * their intents afterwards. HandleAnimations and PlayAnimation share the clip, timer and finished
 * flag: PlayAnimation swaps the clip and waits until HandleAnimations reports completion, then
 * falls back to idle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Abilities;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Combatants;
using Gameplay.Enemies;
using Gameplay.Enemies.Settings;
using Gameplay.Fighters.Data;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Pets;
using Platforms;
using Platforms.Audio;
using static Platforms.Runtime;
using UnityEngine;
using Utils;
using Random = System.Random;

namespace Gameplay.Fighters
{
    public class Fighter : Combatant
    {
        /// <summary>
        /// The clip HandleAnimations evaluates each frame. PlayAnimation replaces it and restores
        /// the skin's idle clip when it finishes.
        /// </summary>
        private CharacterAnimation _currentAnimation;
        /// <summary>
        /// Seconds into the current clip. It resets to zero when a clip completes or a new one
        /// starts.
        /// </summary>
        private float _animationTimer;
        private float _animationProgress;
        /// <summary>
        /// HandleAnimations raises this when progress reaches 1 and PlayAnimation clears it.
        /// PlayAnimation's wait loop polls it.
        /// </summary>
        private bool _animationFinished;
        /// <summary>
        /// The material read back from the renderer after Init assigns the configured enemy
        /// material. UpdateAnimation receives it every frame.
        /// </summary>
        private Material _material;

        /// <summary>
        /// World point above the sprite where Use shows the item image. Init sets it to the
        /// sprite's height plus 0.3 units above the fighter's position.
        /// </summary>
        internal Vector3 ActionImagePosition;

        internal FighterData FighterData => Data as FighterData;

        public void Init(Dungeon dungeon, FighterData data)
        {
            // The base initialiser runs first, before Renderer bounds are read. For example, a
            // fighter at y=0 with a sprite 2 units tall gets an image position of y=2.3.
            Init(dungeon, data, data.CurrentSkin.DefaultSprite);
            ActionImagePosition = transform.position + new Vector3(0.0f, Renderer.bounds.size.y + 0.3f);
            Renderer.material = Configuration.EnemyMaterial;
            _material = Renderer.material;
            _currentAnimation = data.CurrentSkin.IdleAnimation;
            // Starting the idle timer at a random point within the clip's duration means the idle
            // loop doesn't begin at frame zero.
            _animationTimer = UnityEngine.Random.Range(0.0f, _currentAnimation.AnimationSetting.GetDuration());
            _animationProgress = 0;
        }

        protected override void Update()
        {
            base.Update();

            HandleAnimations();
        }

        /// <summary>
        /// Waits a random 0 to 0.2 seconds, then runs the item's abilities the same way Use does.
        /// It skips the image display, animations, ability sounds, pet mirroring, combat delay and
        /// enemy intent refresh. Lucky status effects run once after all repetitions, not once per
        /// repetition.
        /// </summary>
        public IEnumerator UseFillerItem(PickupItemData item, Random rnd )
        {
            yield return new WaitForSeconds((float)rnd.NextDouble() * 0.2f);

            // The fluff collect sound plays only for Fluff-group items that have abilities.
            if( item.Setting.Group == EItemGroup.Fluff && item.Setting.HasAbilities() )
            {
                AudioSystem.PlaySoundEffect( Configuration.AudioSettings.FluffCollectSound, default, 0.0f );
            }

            int abilityRepetitions = 1;
            if( item.Setting.RepeatAbilities )
            {
                // The repetition count is evaluated against the fighter data and the item's base
                // values, then truncated to int. A result of 0 or less skips the ability loop
                // entirely.
                abilityRepetitions = (int)item.Setting.NumberOfAbilityRepetitions.GetValue( FighterData, item.BaseValues );
            }

            bool luckyAbilityTriggered = false;
            if( item.Setting.HasLuckyAbilities )
            {
                // The chance is a percentage: global lucky chance plus the item's bonus plus the
                // status-effect bonus (truncated). Next(0, 100) yields 0 to 99, so a chance of 25
                // triggers on 25 of the 100 values. A chance of 100 or more always triggers, and 0
                // or less never does.
                int chance = Game.Instance.Data.LuckyChance + item.AdditionalLuckyChance;
                chance += (int)Data.CalculateLuckyChanceIncreasePercentageFromStatusEffects();

                Random rng = new Random();
                int luckyAbilityNumber = rng.Next( 0, 100 );
                luckyAbilityTriggered = luckyAbilityNumber < chance;
            }

            List<Ability> abilities;
            if( luckyAbilityTriggered )
            {
                // A lucky roll replaces the normal abilities instead of adding to them.
                abilities = item.GetLuckyAbilities();
            }
            else
            {
                abilities = item.GetAbilities( false );
            }
            
            for( int i = 0; i < abilityRepetitions; i++ )
            {
                foreach( Ability ability in abilities )
                {
                    // ToList gives each ability use its own list instance instead of the item's
                    // ActiveEffects list.
                    List<ItemEffectData> effects = item.ActiveEffects.ToList();
                    yield return ability.Use( this, item.BaseValues, GetEnemies(), GetFriends(), effects, null, rnd, item: item );
                }
            }

            if (luckyAbilityTriggered)
            {
                yield return ExecuteStatusEffects(AbilityTriggerType.OnLuckyAbilityTriggered, rnd);
            }
        }

        public IEnumerator Use( PickupItemData item, Random rnd )
        {
            // Records this item as the last used one on the global game data before anything else
            // runs.
            Game.Instance.Data.LastUsedItem = item;
            int abilityRepetitions = 1;
            if( item.Setting.RepeatAbilities )
            {
                abilityRepetitions = (int)item.Setting.NumberOfAbilityRepetitions.GetValue( FighterData, item.BaseValues );
            }

            // Seeding with item.Seed makes the displayed color and image the same every time this
            // item is used. The color is drawn before the image from the same sequence, so
            // swapping these two calls changes both results.
            Random itemRng = new Random( item.Seed );
            Color color = item.Setting.GetColor( itemRng );
            Sprite sprite = item.Setting.GetImage( itemRng );

            bool luckyAbilityTriggered = false;
            if (item.Setting.HasLuckyAbilities)
            {
                int chance = Game.Instance.Data.LuckyChance + item.AdditionalLuckyChance;
                chance += (int)Data.CalculateLuckyChanceIncreasePercentageFromStatusEffects();

                Random rng = new Random();
                int luckyAbilityNumber = rng.Next(0, 100);
                luckyAbilityTriggered = luckyAbilityNumber < chance;
            }

            List<Ability> abilities;
            if (luckyAbilityTriggered)
            {
                abilities = item.GetLuckyAbilities();
            }
            else
            {
                abilities = item.GetAbilities(false);
            }

            for ( int i = 0; i < abilityRepetitions; i++ )
            {
                // The item image is shown above the fighter once per repetition.
                Dungeon.NumberDisplay.Show( ActionImagePosition, sprite, color, 50, 50, 1, false );

                float attackStartTime = Time.time;
                foreach (Ability ability in abilities)
                {
                    // An ability counts as offensive if it damages a non-self target, or applies a
                    // status effect to a non-self target that isn't friendly. Offensive abilities
                    // play the attack animation; all others play the perform-ability animation.
                    bool hasDirectDamage =  ability.Damage.Enabled && ability.Damage.Target != Ability.EAbilityTarget.Self;
                    bool hasStatusEffectsOnEnemies = ability.ApplyStatusEffect.Enabled && ability.ApplyStatusEffect.Target != Ability.EAbilityTarget.Self && !ability.ApplyStatusEffect.TargetFriendlies;

                    List<ItemEffectData> effects = item.ActiveEffects.ToList();
                    // The animation runs in its own coroutine, so the ability's effects proceed
                    // while it plays.
                    StartCoroutine( PlayAnimation( hasDirectDamage || hasStatusEffectsOnEnemies ? FighterData.CurrentSkin.AttackAnimation : FighterData.CurrentSkin.PerformAbilityAnimation ) );

                    ability.PlaySoundEffect(this);

                    yield return ability.Use( this, item.BaseValues, GetEnemies(), GetFriends(), effects, null, rnd, item: item );
                }

                // Pets mirror only after all of the fighter's abilities in this repetition have
                // run. Each mirroring pet uses every ability not marked DoNotMirror against its
                // own enemies and friends, then runs its OnAbilityUse status effects.
                foreach( Ability ability in abilities )
                {
                    // Iterates over a snapshot of the pet list, so changes to Dungeon.Pets during
                    // the yields don't affect this loop.
                    foreach (Pet pet in Dungeon.Pets.ToList())
                    {
                        bool hasDirectDamage = ability.Damage.Enabled && ability.Damage.Target != Ability.EAbilityTarget.Self;
                        bool hasStatusEffectsOnEnemies = ability.ApplyStatusEffect.Enabled && ability.ApplyStatusEffect.Target != Ability.EAbilityTarget.Self && !ability.ApplyStatusEffect.TargetFriendlies;

                        List<ItemEffectData> effects = item.ActiveEffects.ToList();

                        if( !pet.PetData.Setting.MirrorAllAbilities || ability.DoNotMirror)
                        {
                            continue;
                        }

                        StartCoroutine(pet.PlayAnimation(hasDirectDamage || hasStatusEffectsOnEnemies ? pet.PetData.CurrentSkin.AttackAnimation : pet.PetData.CurrentSkin.PerformAbilityAnimation));

                        yield return ability.Use(pet, item.BaseValues, pet.GetEnemies(), pet.GetFriends(), effects, null, rnd, item: item);

                        yield return pet.ExecuteStatusEffects(AbilityTriggerType.OnAbilityUse, rnd);
                    }
                }

                if (luckyAbilityTriggered)
                {
                    yield return ExecuteStatusEffects(AbilityTriggerType.OnLuckyAbilityTriggered, rnd);
                }

                // Between repetitions, waits out the rest of the combat delay, measured from
                // attackStartTime, with a floor of 0.01 s. For example, a 1.0 s delay with 0.7 s
                // elapsed waits 0.3 s, and with 1.2 s elapsed it waits 0.01 s. No wait follows the
                // last repetition.
                if (i < abilityRepetitions - 1)
                {
                    float elapsedTime = Time.time - attackStartTime;
                    float waitTime = Mathf.Max(0.01f, Configuration.GetCombatDelay - elapsedTime);
                    yield return new WaitForSeconds(waitTime);
                }
            }

            // After the item finishes, every enemy that isn't dead recomputes its intent.
            if( Game.Instance.Dungeon.Enemies != null )
            {
                foreach( Enemy enemy in Game.Instance.Dungeon.Enemies )
                {
                    if( enemy.IsDead )
                    {
                        continue;
                    }

                    enemy.UpdateIntent();
                }
            }
        }

        /// <summary>
        /// Evaluates the current clip at the timer, then advances the timer by the frame time. Once
        /// progress reaches 1, the timer restarts and the finished flag is raised. This makes
        /// looping clips such as idle wrap around and lets PlayAnimation end.
        /// </summary>
        public void HandleAnimations()
        {
            _animationProgress = _currentAnimation.UpdateAnimation( _animationTimer, _material, Renderer, FighterData.CurrentSkin.DefaultSprite );
            _animationTimer += Time.deltaTime;
            if( _animationProgress >= 1)
            {
                _animationTimer = 0;
                _animationFinished = true;
            }
        }

        /// <summary>
        /// Switches to anim from its start and yields each frame until HandleAnimations reports
        /// completion, then returns to idle. If another call starts in the meantime, it resets the
        /// flag and clip, so both calls end when the newer clip finishes.
        /// </summary>
        public IEnumerator PlayAnimation( CharacterAnimation anim )
        {
            _currentAnimation = anim;
            _animationTimer = 0;
            _animationFinished = false;
            while( !_animationFinished )
            {
                yield return true;
            }

            _animationTimer = 0;
            _currentAnimation = FighterData.CurrentSkin.IdleAnimation;
        }

        protected override float PlayGetHitEffect()
        {
            // Uses the setting's own hit sound when CustomSounds is set, otherwise the female or
            // male player sound. A null sound is skipped.
            SoundEffectSetting sound = FighterData.Setting.CustomSounds ? FighterData.Setting.GetHitSound
                : FighterData.Setting.FemaleSounds ? 
                Configuration.AudioSettings.PlayerHitSoundFemale 
                : Configuration.AudioSettings.PlayerHitSoundMale;
            if (sound != null)
            {
                AudioSystem.PlaySoundEffect(sound, transform.position);
            }

            StartCoroutine( PlayAnimation( FighterData.CurrentSkin.GetHitAnimation ) );

            // Returns the get-hit clip's duration while the clip itself plays in a separate
            // coroutine.
            return FighterData.CurrentSkin.GetHitAnimation.AnimationSetting.GetDuration();
        }

        /// <summary>
        /// Plays the death sound and waits for the whole death animation. Then it notifies the
        /// dungeon, and only after that destroys the game object.
        /// </summary>
        public override IEnumerator Die()
        {
            AudioSystem.PlaySoundEffect( FighterData.Setting.CustomSounds ? FighterData.Setting.DeathSound 
                        : FighterData.Setting.FemaleSounds ? 
                    Configuration.AudioSettings.PlayerDeathSoundFemale 
                    : Configuration.AudioSettings.PlayerDeathSoundMale,
                transform.position );
            yield return PlayAnimation( FighterData.CurrentSkin.DeathAnimation );
            Dungeon.OnFighterDied( this );
            Destroy( gameObject );
        }

        public override IEnumerator Vanish()
        {
            // Vanishing does nothing for a fighter beyond yielding once.
            yield return true;
        }

        /// <summary>
        /// Friends are Dungeon.Fighter followed by every pet, in the dungeon's pet order.
        /// </summary>
        public override List<Combatant> GetFriends()
        {
            List<Combatant> result = new List<Combatant> { Dungeon.Fighter };
            foreach( Pet pet in Dungeon.Pets )
            {
                result.Add( pet );
            }

            return result;
        }

        protected override void GetTooltip( out string title, out string description )
        {
            title = FighterData.Setting.Name.ToString();
            description = FighterData.Setting.FighterPerk.GetDescription();
        }

        /// <summary>
        /// Enemies are copied in reverse order of Dungeon.Enemies. A null or empty enemy list gives
        /// an empty result.
        /// </summary>
        public override List<Combatant> GetEnemies()
        {
            List<Combatant> result = new List<Combatant>();

            if (Dungeon.Enemies != null && Dungeon.Enemies.Count > 0)
            {
                for (int i = Dungeon.Enemies.Count - 1; i >= 0; i--)
                {
                    Enemy enemy = Dungeon.Enemies[i];
                    result.Add(enemy);
                }
            }

            return result;
        }
    }
}
