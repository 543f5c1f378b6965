/*
 * A combatant pet that takes its look from its skin and its behaviour from its setting. Init sets
 * up the combatant with the skin's default sprite, starts the idle animation at a random point and
 * plays the appear sound. Each frame, Update can copy the fighter's strength and advances the
 * animation. ExecuteAbility and Use run lists of abilities in order, starting an attack or perform
 * animation without waiting for it to finish. Die and Vanish detach the pet, tell the dungeon, can
 * pass its strength and status effects to the fighter, and destroy the object after 1.5 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Abilities;
using Gameplay.Combatants;
using Gameplay.Enemies;
using Gameplay.Enemies.Settings;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Pets.Data;
using static Platforms.Runtime;
using DG.Tweening;
using UnityEngine;
using Utils;

namespace Gameplay.Pets
{
    public class Pet : Combatant
    {
        private CharacterAnimation _currentAnimation;
        private float _animationTimer;
        private float _animationProgress;
        private bool _animationFinished;
        private Material _material;
        
        /// <summary>
        /// Null when Data is not a PetData; the members below assume that it is.
        /// </summary>
        internal PetData PetData => Data as PetData;
        
        public void Init(Dungeon dungeon, PetData data)
        {
            // CurrentSkin must already be set, as CreatePet does, because the skin's sprite and
            // idle animation are read here.
            Init(dungeon, data, data.CurrentSkin.DefaultSprite);
            Renderer.material = Configuration.EnemyMaterial;
            _material = Renderer.material;
            _currentAnimation = data.CurrentSkin.IdleAnimation;
            _animationTimer = UnityEngine.Random.Range(0f, _currentAnimation.AnimationSetting.GetDuration());
            _animationProgress = 0f;

            if (PetData.Setting.AppearSound != null)
            {
                AudioSystem.PlaySoundEffect(PetData.Setting.AppearSound);
            }
        }

        protected override void Update()
        {
            base.Update();
            // Overwrites the pet's strength with the fighter's every frame, so any strength change
            // made only to the pet lasts at most one frame.
            if (PetData.Setting.SynchronizeStrengthWithPlayer)
            {
                PetData.Strength = Game.Instance.Dungeon.Fighter.FighterData.Strength;
            }
            HandleAnimations();
        }

        public IEnumerator ExecuteAbility(PerkAbilityTrigger trigger, Combatant attacker, System.Random rnd)
        {
            var abilities = trigger.Abilities;
            // The list counts as an attack when any ability deals damage to, or applies a status
            // effect to, a target other than Self.
            if (abilities.Any(a => (a.Damage.Enabled && a.Damage.Target != Ability.EAbilityTarget.Self) ||
                                   (a.ApplyStatusEffect.Enabled && a.ApplyStatusEffect.Target != Ability.EAbilityTarget.Self)))
            {
                // This pet is attacking another combatant
                if (PetData.Setting.AttackSound != null)
                {
                    AudioSystem.PlaySoundEffect(PetData.Setting.AttackSound);
                }
                StartCoroutine(PlayAnimation(PetData.CurrentSkin.AttackAnimation));
            }
            else
            {
                // Does not attack, but also do not wait
                StartCoroutine(PlayAnimation(PetData.CurrentSkin.PerformAbilityAnimation));
            }
            // Each ability is yielded in turn, so the next one starts only after the previous one
            // finishes; they use the pet's own base values and no active effects.
            foreach (var ability in abilities)
            {
                yield return ability.Use(
                    this,
                    PetData.BaseValues,
                    GetEnemies(),
                    GetFriends(),
                    null,
                    attacker
                ,
                    rnd);
            }
        }

        /// <summary>
        /// The item's pet abilities repeat a number of times computed from the pet data and the
        /// item's base values. The cast to int truncates, so 2.7 gives 2, and a value of 0 or less
        /// runs nothing.
        /// </summary>
        public IEnumerator Use(PickupItemData item, System.Random rnd)
        {
            var abilityRepetitions = 1;
            if (item.Setting.RepeatPetAbilities)
            {
                abilityRepetitions = (int)item.Setting.NumberOfPetAbilityRepetitions.GetValue(PetData, item.BaseValues);
            }

            var hasChangedBaseValues = false;
            for (var i = 0; i < abilityRepetitions; i++)
            {
                if (item.Setting.PetAbilities.Any(a => (a.Damage.Enabled && a.Damage.Target != Ability.EAbilityTarget.Self) ||
                                                       (a.ApplyStatusEffect.Enabled && a.ApplyStatusEffect.Target != Ability.EAbilityTarget.Self)))
                {
                    // This pet is attacking another combatant
                    StartCoroutine(PlayAnimation(PetData.CurrentSkin.AttackAnimation));
                }
                else
                {
                    // Does not attack, but also do not wait
                    StartCoroutine(PlayAnimation(PetData.CurrentSkin.PerformAbilityAnimation));
                }
                foreach (var ability in item.Setting.PetAbilities)
                {
                    // ToList gives each ability its own new list of the item's active effects.
                    var effs = item.ActiveEffects.ToList();
                    yield return ability.Use(
                        this,
                        item.BaseValues,
                        GetEnemies(),
                        GetFriends(),
                        effs
                        , null,
                        rnd);

                    // The flag is never reset, so after one base value changes the deck refreshes
                    // at the end of every later repetition.
                    if (ability.ChangeBaseValue.Enabled)
                    {
                        hasChangedBaseValues = true;
                    }
                }

                if (hasChangedBaseValues)
                {
                    Game.Instance.ClawMachine.DeckDisplay.RefreshItems(Game.Instance.Data.Items);
                }
                
                // The combat delay is waited between repetitions only, not after the last one.
                if (i < abilityRepetitions - 1) yield return new WaitForSeconds(Configuration.GetCombatDelay);
            }
        }
        
        public void HandleAnimations()
        {
            // The animation is sampled before the timer advances; reaching progress 1 resets the
            // timer, so the animation loops, and raises the finished flag that PlayAnimation waits
            // for.
            _animationProgress = _currentAnimation.UpdateAnimation(_animationTimer, _material, Renderer, PetData.CurrentSkin.DefaultSprite,false);
            _animationTimer += Time.deltaTime;
            if (_animationProgress >= 1f)
            {
                _animationTimer = 0f;
                _animationFinished = true;
            }
        }
        /// <summary>
        /// A null animation ends at once. Otherwise it waits for the finished flag and then always
        /// returns to the skin's idle animation.
        /// </summary>
        public IEnumerator PlayAnimation(CharacterAnimation anim)
        {
            if (anim != null)
            {
                _currentAnimation = anim;
                _animationTimer = 0f;
                _animationFinished = false;
                while (!_animationFinished)
                {
                    yield return true;
                }
                _animationTimer = 0;
                _currentAnimation = PetData.CurrentSkin.IdleAnimation;
            }
            
        }

        /// <summary>
        /// Returns the length of the hit animation, or 0 when the skin has no hit animation
        /// setting.
        /// </summary>
        protected override float PlayGetHitEffect()
        {
            if (PetData.Setting.HitSound != null)
            {
                AudioSystem.PlaySoundEffect(PetData.Setting.HitSound);
            }
            if (PetData.CurrentSkin.GetHitAnimation.AnimationSetting != null)
            {
                StartCoroutine(PlayAnimation(PetData.CurrentSkin.GetHitAnimation));
                return PetData.CurrentSkin.GetHitAnimation.AnimationSetting.GetDuration();
            }
            return 0f;
        }
        
        public override IEnumerator Die()
        {
            // Disable further wobbling, scaling
            transform.DOKill();
            // The pet is moved under the dungeon with its world position kept, so it stays where
            // it was while it leaves its slot.
            transform.SetParent(Dungeon.transform, true);
            Dungeon.OnPetDied(this);
            HealthBar.gameObject.SetActive(false);
            var seed = new System.Random();
            // Play death animation
            if (PetData.CurrentSkin.DeathAnimation.AnimationSetting != null)
            {
                StartCoroutine(PlayAnimation(PetData.CurrentSkin.DeathAnimation));
            }
            // Any buff transfer finishes before destruction is scheduled, and the 1.5 second delay
            // leaves time for the death animation.
            if (Game.HasSpecialPerk(ESpecialPerkEffect.TransferPetBuffsOnDeath)) yield return TransferBuffsToPlayer(seed);
            Destroy(gameObject, 1.5f);
            yield return true;
        }

        /// <summary>
        /// First adds the pet's strength to the fighter, then reapplies each of the pet's status
        /// effects at the same amount, skipping those marked DontTargetAsRandomBuff.
        /// </summary>
        private IEnumerator TransferBuffsToPlayer(System.Random rnd)
        {
            yield return Game.Instance.Dungeon.Fighter.IncreaseStrength(this, PetData.Strength, rnd);

            foreach (var se in Data.StatusEffects)
            {
                if (se.Setting.DontTargetAsRandomBuff == false)
                {
                    yield return Game.Instance.Dungeon.Fighter.ApplyStatusEffect(
                        this,
                        se.Setting,
                        se.Amount,
                        rnd);
                }
            }
        }
        
        /// <summary>
        /// Same steps as Die, but plays the skin's vanish animation instead.
        /// </summary>
        public override IEnumerator Vanish()
        {
            // Disable further wobbling, scaling
            transform.DOKill();
            transform.SetParent(Dungeon.transform, true);
            Dungeon.OnPetDied(this);
            HealthBar.gameObject.SetActive(false);
            var seed = new System.Random();
            // Play vanish animation
            if (PetData.CurrentSkin.VanishAnimation.AnimationSetting != null)
            {
                StartCoroutine(PlayAnimation(PetData.CurrentSkin.VanishAnimation));
            }
            if (Game.HasSpecialPerk(ESpecialPerkEffect.TransferPetBuffsOnDeath)) yield return TransferBuffsToPlayer(seed);
            Destroy(gameObject, 1.5f);
            yield return true;
        }

        /// <summary>
        /// Every pet in Dungeon.Pets, then the fighter as the last entry.
        /// </summary>
        public override List<Combatant> GetFriends()
        {
            var buddies = new List<Combatant>();
            foreach (var pet in Dungeon.Pets)
            {
                buddies.Add(pet);
            }
            buddies.Add(Dungeon.Fighter);
            return buddies;
        }
        
        /// <summary>
        /// Returns the dungeon's enemies in reverse order, or an empty list when Enemies is null or
        /// empty.
        /// </summary>
        public override List<Combatant> GetEnemies()
        {
            var enemies = new List<Combatant>();
            if (Dungeon.Enemies != null && Dungeon.Enemies.Count > 0)
            {
                for (var i = Dungeon.Enemies.Count - 1; i >= 0; i--)
                {
                    var enemy = Dungeon.Enemies[i];
                    enemies.Add(enemy);
                }
            }
            return enemies;
        }
        
        protected override void GetTooltip(out string title, out string description)
        {
            // The description is built without pet data, so it uses the setting's StartValues
            // rather than this pet's current base values.
            title = PetData.Setting.GetName();
            description = PetData.Setting.GetDescription();
        }
        
        /// <summary>
        /// The world position is kept while reparenting, and the local move tween then slides the
        /// pet to the new parent's origin over tweenDuration.
        /// </summary>
        public void ReorderPosition(Transform newParent, float tweenDuration = 0.5f)
        {
            transform.DOKill(); // Stop any current tween as position will be changed.
            transform.SetParent(newParent, true);
            transform.DOLocalMove(Vector3.zero, tweenDuration);
        }
    }
}
