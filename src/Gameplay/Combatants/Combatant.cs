/*
 * Base behaviour for every dungeon combatant. It builds the sprite, background and health-bar
 * objects, and it runs the combat pipeline for attacks, heals, strength and block changes and
 * status-effect stacks. Most state changes end in ExecuteStatusEffects, which sends one trigger to
 * global perks, difficulty abilities, claw-machine items and the combatant's own status effects.
 * Those effects can call back into these same methods, so the flow is reentrant. Combat
 * bookkeeping is written to Data.LastAttack and to game statistics as it goes, and ResetLastAttack
 * clears it. Init must run before Update or any combat call, because they read Data, Dungeon and
 * HealthBar.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Abilities;
using Gameplay.Abilities.StatusEffects;
using Gameplay.Enemies;
using Gameplay.Enemies.Settings;
using Gameplay.Fighters;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Pets;
using Gameplay.Statistics;
using Utils;
using Platforms;
using Platforms.Achievements;
using Sirenix.OdinInspector;
using UI;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Scripting;
using UnityEngine.UI;
using static Platforms.Runtime;
using Random = System.Random;

#endregion

namespace Gameplay.Combatants {
    public abstract class Combatant : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {
        internal UnityEngine.SpriteRenderer Renderer;
        internal UnityEngine.GameObject Background;
        internal UnityEngine.SpriteRenderer BackgroundSprite;
        internal HealthBar HealthBar;
        internal Dungeon Dungeon;

        internal CombatantData Data;

        internal CharacterAnimation CurrentBackgroundAnimation;

        protected Vector3 HealthBarPositionOffset;
        protected UnityEngine.UI.Image RaycastImage;
        /// <summary>
        /// Set at the moment a lethal hit is resolved, before the OnDeath triggers run. Hits that
        /// arrive while those triggers run see IsDead and stop early, so death handling runs once.
        /// </summary>
        internal bool AlreadyDied;
        private bool _isHover;
        private float _backgroundAnimationTimer;
        private float _backgroundAnimationProgress;

        /// <summary>
        /// Both conditions are needed. Health can reach 0 through other paths before AlreadyDied is
        /// set, and AlreadyDied stays true even if something heals the combatant afterwards.
        /// </summary>
        internal bool IsDead => Data.Health <= 0 || AlreadyDied;

        protected abstract float PlayGetHitEffect();
        public abstract IEnumerator Die();
        public abstract IEnumerator Vanish();
        public abstract List<Combatant> GetFriends();
        public abstract List<Combatant> GetEnemies();
        protected abstract void GetTooltip(out string title, out string description);

        /// <summary>
        /// Clears the status-effect list and adds fresh components and objects. Calling it twice on
        /// one GameObject adds a second SpriteRenderer and Image and instantiates another health
        /// bar.
        /// </summary>
        protected void Init(Dungeon dungeon, CombatantData data, UnityEngine.Sprite sprite) {
            _isHover = false;
            Dungeon = dungeon;
            CurrentBackgroundAnimation = null;
            Data = data;
            Data.StatusEffects = new List<StatusEffectData>();
            Renderer = gameObject.AddComponent<UnityEngine.SpriteRenderer>();
            Renderer.sortingLayerName = "DungeonForeground";
            Renderer.sortingOrder = 1;
            Renderer.sprite = sprite;
            Renderer.ResetBounds();
            // The background object is a child placed at the same position. It uses sorting order
            // 0, so its sprite draws behind the main renderer, which uses order 1.
            Background = new UnityEngine.GameObject("Character Background");
            Background.transform.parent = transform;
            Background.transform.localPosition = UnityEngine.Vector3.zero;
            Background.layer = Configuration.DungeonLayer;
            BackgroundSprite = Background.AddComponent<UnityEngine.SpriteRenderer>();
            BackgroundSprite.sortingLayerName = "DungeonForeground";
            BackgroundSprite.sortingOrder = 0;
            BackgroundSprite.sprite = null;
            BackgroundSprite.material = Configuration.EnemyMaterial;
            _backgroundAnimationTimer = 0;
            _backgroundAnimationProgress = 0;
            AlreadyDied = false;
            // This UI Image is sized to the sprite's bounds and faded to alpha 0 at once. It stays
            // invisible, but it still gives the pointer handlers below an area to hit.
            RaycastImage = gameObject.AddComponent<UnityEngine.UI.Image>();
            RaycastImage.rectTransform.sizeDelta =
                Renderer.bounds.size;
            RaycastImage.CrossFadeAlpha(0, 0, true);

            // The health bar is created under the dungeon's health-bar parent, not under this
            // object. It does not move with the combatant by itself, which is why Update
            // repositions it each frame and OnDestroy destroys it.
            HealthBar = UnityEngine.Object.Instantiate(dungeon.HealthBarPrefab,
                dungeon.HealthBarParent);

            // Pets get a health bar 120 units wide. Other combatants keep the prefab's width.
            if (this is Pet) {
                RectTransform healthBarRectTransform =
                    HealthBar.GetComponent<RectTransform>();
                Vector2 sizeDelta = healthBarRectTransform.sizeDelta;
                sizeDelta.x = 120;
                healthBarRectTransform.sizeDelta = sizeDelta;
            }

            HealthBar.Init(Data);
            HealthBarPositionOffset = new Vector2(0, -0.25f);
            HealthBar.transform.position =
                transform.position + HealthBarPositionOffset;
        }

        /// <summary>
        /// Order: perk, difficulty and machine effects first, then each of the combatant's status
        /// effects. All of them are driven through ExecuteCoroutineSynchronously, so this coroutine
        /// itself yields only once, at the end. The `this != null` test uses Unity's overloaded
        /// equality, so a destroyed combatant skips every effect.
        /// </summary>
        public virtual IEnumerator ExecuteStatusEffects(AbilityTriggerType trigger, Random rng,
            Combatant attacker = null) {
            if (this != null && gameObject != null) {
                ExecutePerkEffects(trigger, rng, attacker).ExecuteCoroutineSynchronously();
                ExecuteDifficultyEffects(trigger, rng, attacker).ExecuteCoroutineSynchronously();
                ExecuteMachineEffects(trigger, rng).ExecuteCoroutineSynchronously();

                // Iterates a copy because a tick may add or remove status effects. Changing
                // Data.StatusEffects during a direct foreach would throw.
                foreach (StatusEffectData effect in Data.StatusEffects.ToList()) {
                    effect.Tick(this, trigger, GetEnemies(), GetFriends(), rng, attacker)
                        .ExecuteCoroutineSynchronously();
                }
            }

            yield return true;
        }

        /// <summary>
        /// Looks at each item currently in the claw machine. For every machine effect whose trigger
        /// matches and whose target type fits this combatant, it yields that effect's Execute.
        /// Items with no machine-effect list are skipped.
        /// </summary>
        private IEnumerator ExecuteMachineEffects(AbilityTriggerType trigger, Random rng) {
            ClawMachine machine = Game.Instance.ClawMachine;
            if (machine == null || machine.CurrentItems == null) {
                yield break;
            }

            foreach (PickupItem item in machine.CurrentItems.ToList()) {
                if (item.Data.Setting.MachineEffects == null) {
                    continue;
                }

                foreach (MachineEffect machineEffect in
                         item.Data.Setting.MachineEffects.Where(a =>
                             a.EffectTrigger == trigger)) {

                    if (!ShouldExecuteAbility(machineEffect.EffectTarget)) {
                        continue;
                    }

                    yield return machineEffect.Execute(this, item, GetEnemies(), GetFriends(), rng);
                }
            }
        }

        /// <summary>
        /// Global perks run for any combatant whose type matches the perk trigger's target. A Pet
        /// also runs its own PetAbilities after that, through Pet.ExecuteAbility.
        /// </summary>
        public virtual IEnumerator ExecutePerkEffects(AbilityTriggerType trigger, Random rng,
            Combatant attacker = null) {
            if (gameObject != null) {
                foreach (PickupItemData perk in Game.Instance.Data.Perks) {
                    if (perk.Setting.PerkAbilities == null) {
                        continue;
                    }

                    foreach (PerkAbilityTrigger perkTrigger in perk.Setting.PerkAbilities.Where(a =>
                                 a.Trigger == trigger)) {
                        if (!ShouldExecuteAbility(perkTrigger.Target)) {
                            continue;
                        }

                        for (int index = 0; perkTrigger.Abilities.Count > index; index++) {
                            Ability ability = perkTrigger.Abilities[index];
                            // The last argument is Math.Max(1, PerkCount). A perk whose count is 0
                            // or negative still applies once, and a count of 3 passes 3.
                            yield return ability.Use(this, perk.BaseValues,
                                GetEnemies(),
                                GetFriends(), null, attacker, rng,
                                Math.Max(1, perk.PerkCount));
                        }
                    }
                }

                if (this is Pet pet && pet.PetData.Setting.PetAbilities != null) {
                    foreach (PerkAbilityTrigger perkTrigger in pet.PetData.Setting.PetAbilities.Where(
                                 a =>
                                     a.Trigger == trigger)) {
                        if (!ShouldExecuteAbility(perkTrigger.Target)) {
                            continue;
                        }

                        yield return pet.ExecuteAbility(perkTrigger, attacker, rng);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the current difficulty's abilities with an empty base-value list and no count
        /// argument. There is no gameObject check here, but ShouldExecuteAbility rejects a
        /// destroyed combatant before any ability runs.
        /// </summary>
        public virtual IEnumerator ExecuteDifficultyEffects(AbilityTriggerType trigger, Random rng,
            Combatant attacker = null) {
            foreach (PerkAbilityTrigger perkTrigger in Game.Instance.Data.Difficulty.Abilities.Where(
                         a =>
                             a.Trigger == trigger)) {
                if (!ShouldExecuteAbility(perkTrigger.Target)) {
                    continue;
                }

                for (int index = 0; perkTrigger.Abilities.Count > index; index++) {
                    Ability ability = perkTrigger.Abilities[index];
                    yield return ability.Use(this, new List<Values.BaseValue>(),
                        GetEnemies(),
                        GetFriends(), null, attacker, rng);
                }
            }
        }

        /// <summary>
        /// Maps a perk target to a combatant type: Fighter, Pet or Enemy. Any other enum value
        /// returns false, so abilities with that target never run from these loops.
        /// </summary>
        private bool ShouldExecuteAbility(EPerkAbilityTarget abilityTarget) {
            if (this == null || gameObject == null) {
                return false;
            }

            switch (abilityTarget) {
                case EPerkAbilityTarget.Fighter:
                    return this is Fighter;
                case EPerkAbilityTarget.Pet:
                    return this is Pet;
                case EPerkAbilityTarget.Enemies:
                    return this is Enemy;
                default:
                    return false;
            }
        }

        protected virtual void Update() {
            HealthBar.transform.position =
                transform.position + HealthBarPositionOffset;

            // When a combatant is highlighted, every other combatant fades: the health bar drops
            // to alpha 0.1 and the sprites to 0.6. With no highlight active, all combatants stay
            // fully opaque.
            if (Dungeon.HighlightedCombatant == this || !Dungeon.ShouldHighlightCombatant) {
                HealthBar.Alpha = 1;
                Renderer.color = new Color(1, 1, 1, 1);
                BackgroundSprite.color = new Color(1, 1, 1, 1);
            }
            else {
                HealthBar.Alpha = 0.1f;
                Renderer.color = new Color(1, 1, 1, 0.6f);
                BackgroundSprite.color = new Color(1, 1, 1, 0.6f);
            }

            // The background object is shown only while an animation is set. The timer is passed
            // into the animation, and it returns to 0 once the reported progress reaches 1, which
            // makes the animation loop.
            if (CurrentBackgroundAnimation != null) {
                Background.SetActive(true);
                _backgroundAnimationProgress =
                    CurrentBackgroundAnimation.UpdateAnimation(
                        _backgroundAnimationTimer, BackgroundSprite.material, BackgroundSprite,
                        CurrentBackgroundAnimation.EnemySprite);
                _backgroundAnimationTimer += Time.deltaTime;
                if (_backgroundAnimationProgress >= 1) {
                    _backgroundAnimationTimer = 0;
                }
            }
            else {
                Background.SetActive(false);
            }
        }

        #region StatusEffects

        /// <summary>
        /// A negative strength lowers Data.Strength; nothing here clamps it. LastAttack records the
        /// requested change. For the Fighter, the HighestStrength statistic is given the current
        /// total every time, even after a decrease.
        /// </summary>
        public IEnumerator IncreaseStrength(Combatant other, double strength, Random rng) {
            Data.LastAttack.StrengthIncrease = strength;
            Data.Strength += strength;

            if (this is Fighter) {
                if (strength > 0) {
                    Game.Instance.Data.Statistics.SetStat(EStatisticType.TotalStrengthGained,
                        strength);
                }

                Game.Instance.Data.Statistics.SetStat(EStatisticType.HighestStrength,
                    Data.Strength);
            }

            // An amount of 0 counts as a loss and fires OnStrengthDecrease.
            yield return ExecuteStatusEffects(
                strength > 0
                    ? AbilityTriggerType.OnStrengthIncrease
                    : AbilityTriggerType.OnStrengthDecrease, rng, other);
        }

        /// <summary>
        /// The block value is clamped at 0 after the change, but LastAttack stores the requested
        /// delta. Example: block 3 with a change of -5 gives block 0, while BlockIncrease records
        /// -5.
        /// </summary>
        public IEnumerator IncreaseBlock(Combatant other, double block, Random rng) {
            Data.LastAttack.BlockIncrease = block;
            Data.Block += block;
            Data.Block = Math.Max(0, Data.Block);

            if (this is Fighter) {
                if (block > 0) {
                    Game.Instance.Data.Statistics.SetStat(EStatisticType.TotalBlockGained, block);
                }

                Game.Instance.Data.Statistics.SetStat(EStatisticType.HighestBlock, Data.Block);
            }

            // As with strength, 0 fires OnBlockDecrease.
            yield return ExecuteStatusEffects(
                block > 0 ? AbilityTriggerType.OnBlockIncrease : AbilityTriggerType.OnBlockDecrease, rng,
                other);
        }

        /// <summary>
        /// Does nothing when the target is already dead or the amount is not positive. The other
        /// combatant must be non-null, because its LastAttack is written. OnGettingHealed triggers
        /// run before health is added, so they see the health value from before the heal.
        /// </summary>
        public IEnumerator GetHealed(Combatant other, double amount, bool isCrit, Random rng) {
            if (Data.Health > 0 && !Data.HasDied && amount > 0) {
                Data.LastAttack.IncomingHeal = amount;
                other.Data.LastAttack.OutgoingHeal = amount;

                if (this is Fighter) {
                    if (amount > 0) {
                        Game.Instance.Data.Statistics.SetStat(EStatisticType.TotalAmountHealed,
                            amount);
                    }
                }

                yield return ExecuteStatusEffects(AbilityTriggerType.OnGettingHealed, rng, other);

                // Health is rounded up and then capped at MaxHealth. Example: health 7.2, max 10,
                // heal 5 gives 12.2, then 13, then 10. The number shown on screen is still the
                // requested 5.
                Data.Health += amount;
                Data.Health = Math.Ceiling(Data.Health);
                Data.Health = Math.Min(Data.Health, Data.MaxHealth);

                if (amount > 0) {
                    Dungeon.NumberDisplay.Show(transform.position, amount,
                        isCrit ? ENumberType.CriticalHealing : ENumberType.Healing);
                }
            }
        }

        /// <summary>
        /// Besides the attack record, this also zeroes the game-wide coin counters, so it should be
        /// called where both should start fresh.
        /// </summary>
        public void ResetLastAttack() {
            Data.LastAttack = new AttackData();
            Game.Instance.Data.CoinsAdded = 0;
            Game.Instance.Data.CoinsRemoved = 0;
        }

        /// <summary>
        /// Returns at once for a dead target. Otherwise the miss roll comes first, but the attack
        /// triggers still run on a miss; only the reflect, dodge and damage steps below are
        /// skipped. When triggerAttackEffects is false and the attacker is another combatant, no
        /// trigger fires and no hit effect or hit sound plays.
        /// </summary>
        public IEnumerator GetAttacked(Combatant attacker, double amount, bool ignoreArmor,
            bool triggerAttackEffects, bool isCrit, Random rng) {
            if (IsDead) {
                yield break;
            }

            bool playEffects = true;
            double missChance = attacker.Data.CalculateMissChanceFromStatusEffects();
            bool missed = false;
            // rng.Next(0, 100) returns 0 to 99. A miss chance of 25 therefore misses on 25 of the
            // 100 values (0 to 24). A chance of 100 or more always misses. Only enemies can miss
            // each other.
            if (IsEnemyOf(attacker) && missChance > 0 && rng.Next(0, 100) < missChance) {
                missed = true;
            }

            if (attacker != this) {
                if (triggerAttackEffects) {
                    yield return ExecuteStatusEffects(
                        AbilityTriggerType.OnGettingAttacked, rng, attacker);

                    if (this is Pet) {
                        yield return ExecuteStatusEffectsOnAll(
                            AbilityTriggerType.OnPetGettingAttacked, rng, attacker);
                    }

                    if (this is Fighter) {
                        yield return ExecuteStatusEffectsOnAll(
                            AbilityTriggerType.OnPlayerGettingAttacked, rng, attacker);
                    }

                    yield return attacker.ExecuteStatusEffects(AbilityTriggerType.OnAttack, rng, this);
                    if (isCrit) {
                        yield return attacker.ExecuteStatusEffects(
                            AbilityTriggerType.OnCriticalAttack, rng, this);
                    }
                }
                else {
                    playEffects = false;
                }
            }

            // The single `|` evaluates both lookups, so ReflectAllAttacks is checked even when the
            // enemy-only ReflectAttack test already succeeded. Reflect-all applies to any
            // attacker. When both effects are present, the reflect-all branch wins and no
            // ReflectAttack stack is spent.
            if (!missed) {
                if ((IsEnemyOf(attacker) && Data.HasStatusEffect(
                        ESpecialStatusEffect.ReflectAttack, out StatusEffectData reflectEffect) |
                    Data.HasStatusEffect(ESpecialStatusEffect.ReflectAllAttacks,
                        out StatusEffectData alwaysReflectEffect)) && triggerAttackEffects) {
                    if (alwaysReflectEffect != null) {
                        alwaysReflectEffect.UpdateDisplay = true;
                        PlayGetHitEffect();
                    }
                    else if (reflectEffect != null) {
                        reflectEffect.UpdateDisplay = true;
                        yield return RemoveStatusEffect(reflectEffect.Setting, 1, rng);
                    }

                    // The reflected hit goes back with the full amount. Its triggerAttackEffects
                    // argument is true by default, and false when an untargetable pet attacker is
                    // replaced by the Fighter as the target.
                    bool ignoreAttackEffect = true;
                    if (attacker is Pet pet && pet.PetData.Setting.CannotBeTargetedByEnemies) {
                        attacker = Game.Instance.Dungeon.Fighter;
                        ignoreAttackEffect = false;
                    }

                    yield return attacker.GetAttacked(this, amount, ignoreArmor,
                        ignoreAttackEffect, isCrit, rng);
                    if (this is Fighter) {
                        Game.Instance.Data.Statistics.SetStat(
                            EStatisticType.TotalDamageReflected, amount);
                    }
                }
                else if (IsEnemyOf(attacker) && Data.HasStatusEffect(
                             ESpecialStatusEffect.AvoidAttack,
                             out StatusEffectData chanceToAvoidEffect) && triggerAttackEffects) {
                    chanceToAvoidEffect.UpdateDisplay = true;
                    Data.LastAttack.TotalDodgedDamage = amount;

                    yield return ExecuteStatusEffects(AbilityTriggerType.OnAttackDodged, rng,
                        attacker);
                    yield return RemoveStatusEffect(chanceToAvoidEffect.Setting, 1, rng);
                    if (this is Fighter) {
                        Game.Instance.Data.Statistics.SetStat(EStatisticType.TotalDamageAvoided,
                            amount);
                    }
                }
                else {
                    if (attacker != this && triggerAttackEffects) {
                        yield return attacker.ExecuteStatusEffects(
                            AbilityTriggerType.OnSuccessfulAttack, rng, this);
                    }

                    // The increase is a percentage. Example: 10 damage with +50 becomes 10 / 100 *
                    // 150 = 15. ReduceIncomingDamageTo1 is applied after this, so the same hit
                    // becomes 1.
                    double damageTakenPercentageIncrease =
                        Data.CalculateDamageTakenPercentageIncreaseFromStatusEffects();
                    amount = (amount / 100f) * (100 + damageTakenPercentageIncrease);
                    if (Data.HasStatusEffect(ESpecialStatusEffect.ReduceIncomingDamageTo1,
                            out _)) {
                        amount = Math.Min(1, amount);
                    }

                    if (playEffects && amount > 0) {
                        PlayGetHitEffect();
                    }

                    // The damage statistic and achievement are recorded when an Enemy is hit,
                    // before block is subtracted. TotalIncomingDamage and TotalOutgoingDamage
                    // likewise hold the amount before block.
                    if (this is Enemy) {
                        AchievementSystem.OnDealingDamage(amount);
                        Game.Instance.Data.Statistics.SetStat(
                            EStatisticType.TotalAttackDamageDealt, amount);
                    }

                    Data.LastAttack.TotalIncomingDamage = amount;
                    attacker.Data.LastAttack.TotalOutgoingDamage = amount;

                    // Block absorbs damage first, unless ignoreArmor is set. Example: block 4
                    // against 15 damage blocks 4, leaves block 0, and 11 damage reaches health.
                    if (Data.Block > 0 && !ignoreArmor) {
                        double blocked = Math.Min(Data.Block, amount);
                        Data.Block -= blocked;
                        amount -= blocked;
                        Dungeon.NumberDisplay.Show(transform.position, blocked,
                            ENumberType.Block);
                        Data.LastAttack.BlockedDamage = blocked;
                        if (playEffects) {
                            AudioSystem.PlaySoundEffect(
                                Configuration.AudioSettings.DamageBlockedSound,
                                transform.position);
                        }

                        yield return ExecuteStatusEffects(AbilityTriggerType.OnBlock, rng,
                            attacker);
                    }

                    // Health is rounded up after damage, so fractional damage loses its fraction.
                    // Example: 20 - 10.5 = 9.5, which becomes 10. HasKilledEnemy is cleared first,
                    // then set only when health falls to 0 or below.
                    Data.Health -= amount;
                    Data.Health = Math.Ceiling(Data.Health);

                    attacker.Data.LastAttack.HasKilledEnemy = false;
                    if (Data.Health <= 0) {
                        attacker.Data.LastAttack.HasKilledEnemy = true;
                        Data.HasDied = true;
                    }

                    Data.Health = Math.Max(0, Data.Health);
                    Data.Health = Math.Min(Data.Health, Data.MaxHealth);

                    if (amount > 0) {
                        if (playEffects) {
                            if (this is Enemy enemy && Data.Health > 0) {
                                AudioSystem.PlaySoundEffect(
                                    enemy.EnemyData.Setting.GetHitSound(), transform.position);
                            }
                        }

                        Dungeon.NumberDisplay.Show(transform.position, amount,
                            isCrit ? ENumberType.CriticalDamage : ENumberType.Damage);
                        // The incoming damage fields are zeroed first, so a hit that does not
                        // reach health leaves no value from an earlier hit. Damage from another
                        // combatant is also written to the attacker's outgoing fields. Self damage
                        // fires OnDealingSelfDamage instead.
                        Data.LastAttack.IncomingHealthDamage = 0;
                        Data.LastAttack.IncomingCriticalHealthDamage = 0;
                        if (attacker != this) {
                            Data.LastAttack.IncomingHealthDamage = amount;
                            attacker.Data.LastAttack.OutgoingHealthDamage = amount;
                            if (isCrit) {
                                Data.LastAttack.IncomingCriticalHealthDamage = amount;
                                attacker.Data.LastAttack.OutgoingCriticalHealthDamage = amount;
                            }
                            else {
                                Data.LastAttack.IncomingCriticalHealthDamage = 0;
                                attacker.Data.LastAttack.OutgoingCriticalHealthDamage = 0;
                            }
                        }
                        else {
                            Data.LastAttack.IncomingHealthDamage = amount;
                            if (this is Fighter) {
                                Game.Instance.Data.Statistics.SetStat(
                                    EStatisticType.TotalSelfDamageDealt, amount);
                            }
                            yield return ExecuteStatusEffects(
                                AbilityTriggerType.OnDealingSelfDamage, rng, attacker);
                        }

                        // For self damage the attacker is this combatant, so it receives both
                        // OnDealingHealthDamage and OnReceivingHealthDamage. The direct-attack
                        // variant fires only when another combatant attacked with
                        // triggerAttackEffects.
                        yield return attacker.ExecuteStatusEffects(
                            AbilityTriggerType.OnDealingHealthDamage, rng, this);
                        yield return ExecuteStatusEffects(
                            AbilityTriggerType.OnReceivingHealthDamage,
                            rng, attacker);
                        if (attacker != this && triggerAttackEffects) {
                            yield return ExecuteStatusEffects(
                                AbilityTriggerType.OnReceivingHealthDamageFromDirectAttack,
                                rng, attacker);
                        }
                    }

                    // AlreadyDied is set before the OnDeath triggers, so reentrant hits return
                    // early. Die is started as its own coroutine instead of being yielded, so this
                    // call finishes without waiting for the death sequence.
                    if (Data.Health <= 0 && !AlreadyDied) {
                        AlreadyDied = true;
                        Data.Health = 0;

                        if (this is Enemy enemy) {
                            AudioSystem.PlaySoundEffect(
                                enemy.EnemyData.Setting.GetDeathSound(), transform.position);
                        }

                        yield return ExecuteStatusEffects(AbilityTriggerType.OnDeath, rng,
                            attacker);
                        StartCoroutine(Die());
                    }
                }
            }
        }

        protected virtual void PlayReflectEffect() { }

        /// <summary>
        /// Returns the Amount of the first entry using this setting, or 0 when there is none. Other
        /// entries with the same setting are not counted.
        /// </summary>
        public double GetStatusEffectCount(StatusEffectSetting statusEffect) {
            StatusEffectData effectData =
                Data.StatusEffects.FirstOrDefault(e => e.Setting == statusEffect);
            if (effectData != null) {
                return effectData.Amount;
            }

            return 0;
        }

        /// <summary>
        /// Amounts of 0 or below are ignored. Checks run in this order: miss roll,
        /// ReflectAllAttacks, ReflectAttack (uses one stack), AvoidAttack (uses one stack and fires
        /// OnAttackDodged), then applying the effect. When unavoidable is set, all of these checks
        /// are skipped.
        /// </summary>
        public IEnumerator ApplyStatusEffect(Combatant source,
            StatusEffectSetting statusEffect, double amount,
            Random rng, bool unavoidable = false, bool resetTriggerCount = false,
            bool replaceExistingStacks = false, PickupItemData itemData = null) {
            if (amount > 0) {
                double missChance = source.Data.CalculateMissChanceFromStatusEffects();
                bool missed = false;
                if (IsEnemyOf(source) && missChance > 0 && rng.Next(0, 100) < missChance) {
                    missed = true;
                }

                if (unavoidable) {
                    missed = false;
                }

                if (!missed) {
                    if (!unavoidable && IsEnemyOf(source) && Data.HasStatusEffect(
                            ESpecialStatusEffect.ReflectAllAttacks,
                            out StatusEffectData effect)) {
                        effect.UpdateDisplay = true;
                        // A reflected effect is applied to the source with the source as its own
                        // origin. IsEnemyOf is then false, so it cannot be reflected or dodged
                        // again. The item data is not passed on.
                        yield return source.ApplyStatusEffect(source, statusEffect, amount, rng,
                            false, false, false);
                    }
                    else {
                        if (!unavoidable && IsEnemyOf(source) && Data.HasStatusEffect(
                                ESpecialStatusEffect.ReflectAttack,
                                out StatusEffectData reflectEffect)) {
                            reflectEffect.UpdateDisplay = true;
                            yield return RemoveStatusEffect(reflectEffect.Setting, 1, rng);

                            yield return source.ApplyStatusEffect(source, statusEffect, amount, rng,
                                false, false, false);
                        }
                        else {
                            if (!unavoidable && IsEnemyOf(source) && Data.HasStatusEffect(
                                    ESpecialStatusEffect.AvoidAttack,
                                    out StatusEffectData chanceToAvoidEffect)) {
                                chanceToAvoidEffect.UpdateDisplay = true;
                                yield return ExecuteStatusEffects(AbilityTriggerType.OnAttackDodged,
                                    rng, source);
                                yield return RemoveStatusEffect(chanceToAvoidEffect.Setting, 1, rng);
                            }
                            else {
                                StatusEffectData existingActiveEffect =
                                    Data.StatusEffects.FirstOrDefault(e =>
                                        e.Setting == statusEffect);

                                if (resetTriggerCount && existingActiveEffect != null) {
                                    existingActiveEffect.TriggerCount = 0;
                                }

                                // Poison applied to an Enemy gets the game-wide AdditionalPoison
                                // bonus added. This happens after resetTriggerCount, and before
                                // the amount is stacked or stored.
                                if (statusEffect.IsPoison && this is Enemy) {
                                    amount += Game.Instance.Data.AdditionalPoison;
                                }

                                // A stackable effect that is already present is either overwritten
                                // or increased, and only an increase fires
                                // OnStatusEffectIncreased. A non-stackable effect gets a new
                                // separate entry unless CanOnlyBeOneEffect is set. If that flag is
                                // set and the effect exists, nothing is added.
                                if (statusEffect.CanBeStacked && existingActiveEffect != null) {
                                    if (replaceExistingStacks) {
                                        existingActiveEffect.SetAmount(amount);
                                    }
                                    else {
                                        existingActiveEffect.IncreaseAmount(amount);
                                        yield return existingActiveEffect.Tick(this,
                                            AbilityTriggerType.OnStatusEffectIncreased,
                                            GetEnemies(),
                                            GetFriends(), rng);
                                    }
                                }
                                else if (existingActiveEffect == null ||
                                         !statusEffect.CanOnlyBeOneEffect) {
                                    StatusEffectData data = new StatusEffectData();
                                    data.Init(statusEffect, amount, source);
                                    data.Item = itemData;

                                    Data.StatusEffects.Add(data);
                                    HealthBar.AddStatusEffect(data);

                                    // The most recently added effect that has a background
                                    // animation replaces whatever animation is currently playing.
                                    if (data.Setting.HasBackgroundAnimation) {
                                        CurrentBackgroundAnimation =
                                            data.Setting.BackgroundAnimation;
                                    }

                                    yield return data.Tick(this,
                                        AbilityTriggerType.OnStatusEffectAdded, GetEnemies(),
                                        GetFriends(), rng);
                                }

                                yield return true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only Fighter–Enemy and Pet–Enemy pairs count, in either order. Fighter and Pet are never
        /// enemies of each other, and neither are two combatants of the same type. Misses, reflects
        /// and dodges depend on this test.
        /// </summary>
        private bool IsEnemyOf(Combatant other) {
            if (this is Fighter && other is Enemy) {
                return true;
            }

            if (this is Enemy && other is Fighter) {
                return true;
            }

            if (this is Enemy && other is Pet) {
                return true;
            }

            if (this is Pet && other is Enemy) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reduces the first entry with this setting by the given number of stacks. If no entry
        /// exists, it does nothing.
        /// </summary>
        public IEnumerator RemoveStatusEffect(StatusEffectSetting statusEffect, int amount,
            Random rng) {
            StatusEffectData effect = Data.StatusEffects.FirstOrDefault(e => e.Setting == statusEffect);
            if (effect != null) {
                yield return RemoveStatusEffect(effect, amount, rng);
            }
        }

        public IEnumerator RemoveStatusEffectAllStacks(StatusEffectSetting statusEffect,
            Random rng) {
            StatusEffectData effect = Data.StatusEffects.FirstOrDefault(e => e.Setting == statusEffect);
            if (effect != null) {
                yield return RemoveStatusEffectAllStacks(effect, rng);
            }
        }

        /// <summary>
        /// The entry is removed only when its amount reaches 0 or below. If its animation was
        /// playing, the first remaining effect that has one takes over, or the background is
        /// cleared. The entry gets its OnStatusEffectRemoved tick after it has left the list.
        /// </summary>
        public IEnumerator RemoveStatusEffect(StatusEffectData effect, double amount, Random rng) {
            effect.ReduceAmount(amount);
            if (effect.Amount <= 0) {
                Data.StatusEffects.Remove(effect);
                HealthBar.RemoveStatusEffect(effect);

                if (CurrentBackgroundAnimation == effect.Setting.BackgroundAnimation) {
                    StatusEffectData data =
                        Data.StatusEffects.FirstOrDefault(e =>
                            e.Setting.HasBackgroundAnimation);
                    CurrentBackgroundAnimation = data?.Setting.BackgroundAnimation;
                }

                yield return effect.Tick(this, AbilityTriggerType.OnStatusEffectRemoved, GetEnemies(),
                    GetFriends(),
                    rng);
            }
        }

        /// <summary>
        /// Removes the entry no matter what its amount is. The animation handover and the
        /// OnStatusEffectRemoved tick work as in the stack-based removal above.
        /// </summary>
        public IEnumerator RemoveStatusEffectAllStacks(StatusEffectData effect, Random rng) {
            effect.ReduceAmount(effect.Amount);
            Data.StatusEffects.Remove(effect);
            HealthBar.RemoveStatusEffect(effect);

            if (CurrentBackgroundAnimation == effect.Setting.BackgroundAnimation) {
                StatusEffectData data =
                    Data.StatusEffects.FirstOrDefault(e =>
                        e.Setting.HasBackgroundAnimation);
                CurrentBackgroundAnimation = data?.Setting.BackgroundAnimation;
            }

            yield return effect.Tick(this, AbilityTriggerType.OnStatusEffectRemoved, GetEnemies(),
                GetFriends(),
                rng);
        }

        #endregion

        protected virtual void OnDestroy() {
            // The health bar lives outside this object's hierarchy, so it is destroyed explicitly.
            // A tooltip this combatant opened is hidden so it is not left on screen.
            if (HealthBar != null) {
                Destroy(HealthBar.gameObject);
            }

            if (_isHover) {
                Runtime.Instance.MouseToolTip.Hide();
            }
        }

        protected void OnDisable() {
            if (_isHover) {
                Runtime.Instance.MouseToolTip.Hide();
            }
        }

        public void OnPointerEnter(PointerEventData eventData) {
            // While the dungeon overview is open, hovering shows no tooltip and clicks go to the
            // overview instead.
            if (Game.Instance.DungeonOverview.IsShown()) {
                return;
            }

            GetTooltip(out string title, out string description);
            Runtime.Instance.MouseToolTip.Show(title, description);
            _isHover = true;
        }

        public void OnPointerExit(PointerEventData eventData) {
            Runtime.Instance.MouseToolTip.Hide();
            _isHover = false;
        }

        public void OnPointerClick(PointerEventData eventData) {
            if (Game.Instance.DungeonOverview.IsShown()) {
                Game.Instance.DungeonOverview.OnCombatantClicked(this);
            }
        }

        /// <summary>
        /// When delay is positive, waits a random time from 0 up to just under delay seconds first.
        /// Then it runs the trigger on the Fighter, on each living pet and on each living enemy, in
        /// that order. It iterates copies, so combatants added or removed during the triggers do
        /// not break the loops.
        /// </summary>
        public static IEnumerator ExecuteStatusEffectsOnAll(AbilityTriggerType effect, Random rnd,
            Combatant attacker = null, float delay = 0) {
            if (delay > 0) {
                yield return new WaitForSeconds((float)rnd.NextDouble() * delay);
            }

            yield return Game.Instance.Dungeon.Fighter.ExecuteStatusEffects(effect, rnd, attacker);
            if (Game.Instance.Dungeon.Pets != null) {
                foreach (Pet pet in Game.Instance.Dungeon.Pets.ToList()) {
                    if (!pet.IsDead) {
                        yield return pet.ExecuteStatusEffects(effect, rnd, attacker);
                    }
                }
            }

            if (Game.Instance.Dungeon.Enemies != null) {
                foreach (Enemy enemy in Game.Instance.Dungeon.Enemies.ToList()) {
                    if (!enemy.IsDead) {
                        yield return enemy.ExecuteStatusEffects(effect, rnd, attacker);
                    }
                }
            }
        }
    }
}
