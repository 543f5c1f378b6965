/*
 * Defines one configurable ability as a set of optional action blocks: damage, healing, block,
 * strength, status effects, claw-machine items, currency, liquid, claws, base values, pets,
 * enemies and killing. Use packs its arguments into one AbilityData and runs each enabled block in
 * a fixed order as a nested coroutine step. Each block's Execute builds a candidate list from the
 * EAbilityTarget setting, then calls ExecuteAction once per chosen target, writing that target
 * into the shared data. Amounts come from CalculatedValue.GetValue on combatant data and base
 * values, scaled by data.Multiplier and the global multipliers in Game.Instance.Data. Two static
 * fields record the current and previous target across every Ability instance, so a later action
 * can aim at the previous target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Utils;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Abilities.StatusEffects;
using Gameplay.Claws.Settings;
using Gameplay.Combatants;
using Gameplay.Currencies;
using Gameplay.Enemies;
using Gameplay.Enemies.Settings;
using Gameplay.Fighters;
using Gameplay.Fighters.Settings;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Liquid.Settings;
using Gameplay.Pets;
using Gameplay.Pets.Data;
using Gameplay.Pets.Settings;
using Gameplay.Rooms;
using Gameplay.Values;
using static Platforms.Runtime;
using UnityEngine;
using UnityEngine.Serialization;
using Random = System.Random;

namespace Gameplay.Abilities
{
    [Serializable]
    public class Ability
    {
        /// <summary>
        /// Selects which status effects RemoveStatusEffectSetting removes. SingleEffect reads
        /// StatusEffect and MultipleEffects reads the StatusEffects array; the All* filters read
        /// the target's current effects at execution time, filtered by buff or debuff type.
        /// </summary>
        public enum EStatusEffectFilter
        {
            SingleEffect,
            AllBuffs,
            AllDebuffs,
            AllEffects,
            MultipleEffects
        }

        /// <summary>
        /// Read by AbilityAction.Execute. AllTargets and Everyone run the action once per
        /// candidate; every other value resolves to one combatant through ChooseBestTarget, or to
        /// none.
        /// </summary>
        [Serializable]
        public enum EAbilityTarget
        {
            Self,
            FirstTarget,
            LastTarget,
            AllTargets,
            Attacker,
            RandomTarget,
            Fighter,
            PreviousTarget,
            Everyone
        }

        /// <summary>
        /// Chooses which status effects ApplyStatusEffectSetting applies: a configured effect,
        /// every matching active effect on the target, one random active effect, or random
        /// configured buffs.
        /// </summary>
        [Serializable]
        public enum EApplyStatusEffectTarget
        {
            SpecificEffect,
            AllActiveBuffs,
            AllActiveDebuffs,
            RandomNewBuff,
            RandomActiveBuff,
            RandomActiveDebuff
        }

        /// <summary>
        /// Deals damage to the chosen target and, through SpreadDamage modifications, splash damage
        /// to the target's other friends; the flags turn off parts of the damage pipeline.
        /// </summary>
        [Serializable]
        public class DamageSetting : AbilityAction
        {
            public CalculatedValue DamageAmount = new ItemBaseValue();
            public CalculatedValue BaseCritChance = new Number();
            public bool IgnoreArmor;

            [FormerlySerializedAs("IgnoreStrength")]
            public bool IgnoreAttackDamageModifiers;

            public bool IgnoreDamageModifiers;
            public bool DontTriggerOnAttackEffects;
            public bool CanCrit;

            /// <summary>
            /// Computes damage in stages: base value times multiplier plus flat bonuses, then item
            /// modifications, then the source's reduction percentage, then side-specific percentage
            /// and global multipliers, then an optional crit. Splash hits land before the main hit.
            /// Example: base 10, multiplier 2, Strength 3, status increase 1, no decrease gives 24;
            /// with a 25 percent reduction that is 18; a fighter hitting an enemy with a 50 percent
            /// increase and a DamageMultiplier of 1 deals 27.
            /// </summary>
            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                var baseValues = data.BaseValues;
                var statusEffectSource = data.StatusEffectSource;
                var mult = data.Multiplier;
                var modifications = data.Modifications;
                var target = data.Target;
                var rnd = data.RandomGenerator;
                var source = data.Source;


                // When a status effect supplies the damage, its data provides the base value,
                // Strength and percentage bonus. The flat status-effect terms, the reduction and
                // the crit bonus are still read from data.Source.
                var damageSource = (statusEffectSource != null) ? statusEffectSource : source;

                double damageFromBaseValue = DamageAmount.GetValue(damageSource.Data, baseValues); 

                double damageIncreaseFromStatusEffect = source.Data.CalculateAttackDamageIncreaseFromStatusEffects();
                double damageDecreaseFromStatusEffects = source.Data.CalculateAttackDamageDecreaseFromStatusEffects();

                // Strength and the status-effect increase are flat and are not scaled by the
                // multiplier. Example: base 5, multiplier 3, Strength 2, increase 0, decrease 4
                // gives 15 + 2 - 4 = 13.
                double damage = (damageFromBaseValue * mult) + damageSource.Data.Strength + damageIncreaseFromStatusEffect - damageDecreaseFromStatusEffects;

                // Keeps only the scaled base value and discards Strength and the status-effect
                // flat terms.
                if (IgnoreAttackDamageModifiers)
                {
                    damage = damageFromBaseValue * mult;
                }

                // A decrease larger than the rest of the damage leaves zero rather than a negative
                // amount.
                damage = Math.Max(damage, 0);

                double aoeDamage = 0;

                // Each item effect is applied Count times, so two stacks of an IncreaseDamage
                // modification compound. SpreadDamage reads the damage as it stands at that point,
                // so the order of modifications in ItemModifications changes the splash amount.
                foreach (var itemEffect in modifications)
                {
                    for (int i = 0; i < itemEffect.Count; i++)
                    {
                        foreach (Modification mod in itemEffect.Setting.ItemModifications)
                        {
                            if (mod is IncreaseDamage increaseDamage)
                            {
                                damage = increaseDamage.CalculateDamage(damage, damageSource.Data, baseValues);
                            }

                            if (mod is SpreadDamage spreadDamage)
                            {
                                aoeDamage += spreadDamage.CalculateAOEDamage(damage, damageSource.Data, baseValues);
                            }
                        }
                    }
                }

                // The reduction is a percentage taken from the source's own status effects. For
                // example, 20 means damage and splash are multiplied by 0.8, and 100 or more
                // leaves zero or less.
                double damageReductionPercentage = source.Data.CalculateDamageReductionPercentageFromStatusEffects();
                damage = (damage / 100) * (100 - damageReductionPercentage);
                aoeDamage = (aoeDamage / 100) * (100 - damageReductionPercentage);

                // The three checks below are not exclusive. A pet that attacks an enemy through a
                // status effect gets the percentage increase, the global DamageMultiplier and the
                // PetDamageMultiplier.
                if (!IgnoreDamageModifiers)
                {
                    // Fighters, and any status-effect-driven damage, gain the source's percentage
                    // increase and the global DamageMultiplier, but only against an Enemy target.
                    if (damageSource is Fighter || statusEffectSource != null)
                    {
                        if (target is Enemy)
                        {
                            double percentageIncrease = damageSource.Data.CalculateDamageIncreasePercentageFromStatusEffects();
                            damage = (damage / 100) * (100 + percentageIncrease);
                            aoeDamage = (aoeDamage / 100) * (100 + percentageIncrease);
                            damage *= Game.Instance.Data.DamageMultiplier;
                            aoeDamage *= Game.Instance.Data.DamageMultiplier;
                        }
                    }

                    // Direct enemy attacks on the fighter gain only the enemy's percentage
                    // increase and skip the global DamageMultiplier.
                    if (damageSource is Enemy && statusEffectSource == null && target is Fighter)
                    {
                        double percentageIncrease = damageSource.Data.CalculateDamageIncreasePercentageFromStatusEffects();
                        damage = (damage / 100) * (100 + percentageIncrease);
                        aoeDamage = (aoeDamage / 100) * (100 + percentageIncrease);
                    }

                    // Applies to pets whatever the target is.
                    if (damageSource is Pet)
                    {
                        damage *= Game.Instance.Data.PetDamageMultiplier;
                        aoeDamage *= Game.Instance.Data.PetDamageMultiplier;
                    }
                }
                else
                {
                    // Ignoring damage modifiers also discards all splash damage, though the item
                    // modifications above have already changed the main damage.
                    aoeDamage = 0;
                }

                bool isCrit = false;

                // Enemies never crit. The chance is in percent: rnd.Next(0, 100) yields 0 to 99,
                // so a chance of 25 succeeds on 25 of the 100 values, 100 or more always crits and
                // 0 or less never does.
                if (CanCrit && source is not Enemy)
                {
                    double critChance =
                        BaseCritChance.GetValue(damageSource.Data, baseValues) +
                        Game.Instance.Data.CriticalChance +
                        (source.Data.CalculateCritChanceIncreasePercentageFromStatusEffects());


                    if (rnd.Next(0, 100) < critChance)
                    {
                        isCrit = true;
                        // A crit scales both the main and the splash damage by the same
                        // CriticalDamageMultiplier.
                        damage *= Game.Instance.Data.CriticalDamageMultiplier;
                        aoeDamage *= Game.Instance.Data.CriticalDamageMultiplier;
                    }
                }
                
                // Splash skips the main target itself. Judging by the main call's argument order,
                // splash hits do not ignore armor and pass false for the on-attack trigger flag.
                if (aoeDamage > 0)
                {
                    List<Combatant> friends = target.GetFriends();
                    
                    foreach (var friend in friends)
                    {
                        if (friend != target)
                        {
                            // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and
                            // 3.5 becomes 4. The same applies to the main hit.
                            yield return friend.GetAttacked(damageSource, Math.Round(aoeDamage), false, false,
                                isCrit, rnd);
                        }
                    }
                }

                // The main hit is awaited after all splash hits, with the configured armor and
                // on-attack settings.
                yield return target.GetAttacked(damageSource, Math.Round(damage), IgnoreArmor,
                    !DontTriggerOnAttackEffects, isCrit, rnd);
            }
        }

        /// <summary>
        /// Adds items to the claw machine. Only one source is used per run, checked in this
        /// priority: CompletelyRandomItem, then RandomItemFromDeck, then ItemFromStatusEffect, then
        /// the configured Item.
        /// </summary>
        [Serializable]
        public class AddItemSetting : AbilityAction
        {
            public bool RandomItemFromDeck;
            public bool CompletelyRandomItem;
            public bool ItemFromStatusEffect;

            private bool hideSpecificItem => (RandomItemFromDeck || CompletelyRandomItem || ItemFromStatusEffect);
            public PickupItemSetting Item;
            public bool Upgraded;
            public CalculatedValue ItemAmount = new ItemBaseValue();
            public CalculatedValue MaximumAmount = new Number();
            public bool ApplyMaterialFromCurrentItem;
            public bool NoDelay;
            public bool TriggerInMysteryRooms;
            public bool HasMaximum;

            /// <summary>
            /// The amount is resolved once and shared by every source branch except
            /// ItemFromStatusEffect, which adds exactly one item.
            /// </summary>
            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                // Rounds up after scaling, so a value of 1.5 with a multiplier of 1.5 gives 2.25
                // and adds 3 items.
                int amount = (int)Math.Ceiling(ItemAmount.GetValue(data.Source.Data, data.BaseValues) * data.Multiplier);
                
                if (HasMaximum)
                {
                    // The maximum is truncated to int and applied after scaling. A maximum of 2.9
                    // caps the amount at 2.
                    amount = Math.Min((int)MaximumAmount.GetValue(data.Source.Data, data.BaseValues), amount);
                }

                // In mystery claw machine rooms the amount drops to zero unless
                // TriggerInMysteryRooms is set. The add calls below still run, with zero items.
                if (TriggerInMysteryRooms == false &&
                    Game.GetCurrentRoom().RoomType == EMapTileType.MysteryClawMachine)
                {
                    amount = 0;
                }

                if (CompletelyRandomItem)
                {
                    if (NoDelay)
                    {
                        // With NoDelay the add coroutine is started on Game.Instance and not
                        // awaited, so the rest of the ability continues while the items arrive.
                        Game.Instance.StartCoroutine(Game.Instance.ClawMachine.AddRandomItems(amount, data.RandomGenerator,
                            0f, Upgraded));

                    }
                    else
                    {
                        yield return Game.Instance.ClawMachine.AddRandomItems(amount, data.RandomGenerator, 0f,
                            Upgraded);
                    }
                }
                else if (RandomItemFromDeck)
                {
                    if (NoDelay)
                    {
                        Game.Instance.StartCoroutine(Game.Instance.ClawMachine.AddRandomItemsFromDeck(amount));
                    }
                    else
                    {
                        yield return Game.Instance.ClawMachine.AddRandomItemsFromDeck(amount);
                    }
                }
                else if (ItemFromStatusEffect)
                {
                    // Uses the item stored on the status effect that triggered this ability. When
                    // there is no effect or no item, nothing is added.
                    StatusEffectData effect = data.CurrentStatusEffect;
                    
                    if (effect != null && effect.Item != null)
                    {
                        if (NoDelay)
                        {
                            Game.Instance.StartCoroutine(Game.Instance.ClawMachine.AddItem(effect.Item));
                        }
                        else
                        {
                            yield return Game.Instance.ClawMachine.AddItem(effect.Item);
                        }
                    }
                }
                else
                {
                    // The current item's material is copied only when the flag is set and a
                    // current item was passed to Use; otherwise null is passed with apply set to
                    // false.
                    bool apply = ApplyMaterialFromCurrentItem && data.CurrentItem != null;
                    ItemMaterialSetting material = apply ? data.CurrentItem.Material : null;
                    
                    if (NoDelay)
                    {
                        Game.Instance.StartCoroutine(Game.Instance.ClawMachine.AddItems(Item, amount, 0, Upgraded, apply, material));
                    }
                    else
                    {
                        yield return Game.Instance.ClawMachine.AddItems(Item, amount, 0, Upgraded, apply, material);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a share of matching claw-machine items. The percentage is evaluated on the
        /// source and passed as a float, and particles are passed only when ShowParticleEffect is
        /// set.
        /// </summary>
        [Serializable]
        public class DestroyItemSetting : AbilityAction
        {
            public CalculatedValue PercentageOfItems = new ItemBaseValue();
            public EffectTarget TargetItems;
            public bool ShowParticleEffect;
            public ParticleSystem Particles;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                yield return Game.Instance.ClawMachine.RemoveRandomItems(TargetItems,
                    (float)PercentageOfItems.GetValue(data.Source.Data, data.BaseValues),
                    ShowParticleEffect ? Particles : null);
            }
        }

        /// <summary>
        /// Applies an item effect to randomly chosen claw-machine items that match TargetItems and
        /// do not already carry that effect.
        /// </summary>
        [Serializable]
        public class ApplyItemEffect : AbilityAction
        {
            public ItemEffectSetting Effect;
            public CalculatedValue TargetCount = new ItemBaseValue();
            public EffectTarget TargetItems;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                List<BaseValue> baseValues = data.BaseValues;
                double mult = data.Multiplier;
                Random rnd = data.RandomGenerator;

                // Items that already have the effect are excluded, so repeated uses spread the
                // effect instead of stacking it on one item.
                List<PickupItem> eligibleItems = Game.Instance.ClawMachine.CurrentItems.Where(c =>
                        TargetItems.IsTarget(c) &&
                        c.Data.ActiveEffects.All(e => e.Setting != Effect))
                    .ToList();

                eligibleItems.Shuffle(rnd);
                double count = TargetCount.GetValue(source.Data, baseValues);
                
                // Because the loop below compares an int with a double, a fractional count rounds
                // up: 2.5 applies the effect to three items. Taking the minimum with the list size
                // keeps the index in range.
                double finalCount = Math.Min(eligibleItems.Count, count * mult);
                
                for (int i = 0; i < finalCount; i++)
                {
                    eligibleItems[i].ApplyItemEffect(source, Effect);
                }

                yield return true;
            }
        }

        /// <summary>
        /// Grants currency, shows the number at the source, and optionally fires OnCoinsAdded on
        /// every combatant.
        /// </summary>
        [Serializable]
        public class AddCurrency : AbilityAction
        {
            public CurrencySetting Currency;
            public CalculatedValue CurrencyAmount = new ItemBaseValue();
            public bool DontTriggerCoinsAddedEvent;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                List<BaseValue> baseValues = data.BaseValues;
                double mult = data.Multiplier;

                double baseAmount = CurrencyAmount.GetValue(source.Data, baseValues);
                // Rounds up twice, once after the ability multiplier and once after the global
                // CurrencyMultiplier. Example: 5 times 1.5 gives 7.5, which rounds to 8; 8 times
                // 1.2 gives 9.6, which rounds to 10.
                double amount = Math.Ceiling(baseAmount * mult);
                
                amount = Math.Ceiling(amount * Game.Instance.Data.CurrencyMultiplier);
                
                // A zero result skips the grant, the number display and the trigger.
                if (amount != 0)
                {
                    yield return Game.Instance.AddCurrencyWaitForAnimation(Currency, amount);
                    Game.Instance.Dungeon.NumberDisplay.ShowCurrency(source.transform.position, Currency, amount);

                    if (!DontTriggerCoinsAddedEvent)
                    {
                        // The amount is stored on the game data before the trigger runs, so it is
                        // in place while the OnCoinsAdded status effects execute.
                        Game.Instance.Data.CoinsAdded = amount;
                        yield return Combatant.ExecuteStatusEffectsOnAll(
                            AbilityTriggerType.OnCoinsAdded, data.RandomGenerator
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Takes currency away. Unlike AddCurrency, no global currency multiplier applies, and
        /// OnCoinsRemoved always fires when the amount is non-zero.
        /// </summary>
        [Serializable]
        public class RemoveCurrency : AbilityAction
        {
            public CurrencySetting Currency;
            public CalculatedValue CurrencyAmount = new ItemBaseValue();

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                List<BaseValue> baseValues = data.BaseValues;
                double mult = data.Multiplier;

                double baseAmount = CurrencyAmount.GetValue(source.Data, baseValues);
                double amount = Math.Ceiling(baseAmount * mult);

                if (amount != 0)
                {
                    yield return Game.Instance.RemoveCurrencyWaitForAnimation(Currency, amount);
                    // The amount is shown negated so the display reads as a loss.
                    Game.Instance.Dungeon.NumberDisplay.ShowCurrency(source.transform.position, Currency, -amount);
                    Game.Instance.Data.CoinsRemoved = amount;
                    yield return Combatant.ExecuteStatusEffectsOnAll(
                        AbilityTriggerType.OnCoinsRemoved, data.RandomGenerator
                    );
                }
            }
        }

        /// <summary>
        /// Changes the claw machine's liquid, its level, or both. The liquid change is awaited
        /// before the level change.
        /// </summary>
        [Serializable]
        public class SetWaterLevel : AbilityAction
        {
            public bool ChangeLiquid;
            public bool OnlyChangeIfEmpty;
            public LiquidSetting Liquid;
            public bool ChangeLevel;
            public CalculatedValue Level = new ItemBaseValue();

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                List<BaseValue> baseValues = data.BaseValues;
                
                if (ChangeLiquid)
                {
                    // With OnlyChangeIfEmpty set, the liquid changes only when the current level
                    // is at most 0.01; above that, nothing happens to the liquid.
                    if (OnlyChangeIfEmpty && Game.Instance.ClawMachine.ClawMachineBox.WaterLevel.GetWaterLevel() <=
                        0.01f)
                    {
                        yield return Game.Instance.ClawMachine.ClawMachineBox.WaterLevel.ChangeLiquid(this.Liquid);
                    }
                    else if (!OnlyChangeIfEmpty)
                    {
                        yield return Game.Instance.ClawMachine.ClawMachineBox.WaterLevel.ChangeLiquid(this.Liquid);
                    }
                }

                if (ChangeLevel)
                {
                    // The level is evaluated on the source, passed as a float, and applied with
                    // the source as the cause.
                    yield return Game.Instance.ClawMachine.ClawMachineBox.WaterLevel.ChangeWaterLevel(source,
                        (float)Level.GetValue(source.Data, baseValues), data.RandomGenerator);
                }
            }
        }

        /// <summary>
        /// Replaces the next claw with the configured one and waits for the claw machine to finish.
        /// </summary>
        [Serializable]
        public class ReplaceClaw : AbilityAction
        {
            public ClawSetting Claw;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                yield return Game.Instance.ClawMachine.ReplaceNextClaw(Claw);
            }
        }

        /// <summary>
        /// Queues a claw in one of two ways depending on who uses the ability.
        /// </summary>
        [Serializable]
        public class AddClawSetting : AbilityAction
        {
            public ClawSetting Claw;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                // A fighter's claw is awaited for the next turn. Any other source sets the next
                // enemy claw immediately, without waiting.
                if (data.Source is Fighter)
                {
                    yield return Game.Instance.ClawMachine.AddClawNextTurn(Claw);
                }
                else
                {
                    Game.Instance.ClawMachine.SetNextEnemyClaw(Claw);
                }
            }
        }

        /// <summary>
        /// Replaces randomly chosen matching items in one of two ways: spawning new items at each
        /// item's position and destroying it, or swapping new data into the existing item object.
        /// </summary>
        [Serializable]
        public class ReplaceItemAction : AbilityAction
        {
            public EffectTarget TargetItems;
            public bool ReAddToSpawnlist;
            public bool ReplaceAllItems;
            public CalculatedValue TargetCount;
            public CalculatedValue ItemCount = new ItemBaseValue();
            public PickupItemSetting ReplacementItem;
            public bool Upgraded;
            public bool SpawnMultipleItems;
            public bool KeepItemCollider;
            public bool KeepItemMaterial;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                List<BaseValue> baseValues = data.BaseValues;
                double mult = data.Multiplier;
                Random rnd = data.RandomGenerator;

                List<PickupItem> eligibleItems = Game.Instance.ClawMachine.CurrentItems.Where(c =>
                        TargetItems.IsTarget(c))
                    .ToList();

                eligibleItems.Shuffle(rnd);

                // ReplaceAllItems starts from the full eligible count. The multiplier still scales
                // it, but the Min below caps it at the list size.
                double count = eligibleItems.Count;
                if (!ReplaceAllItems)
                {
                    count = TargetCount.GetValue(source.Data, baseValues);
                }
                
                // Fractional counts round up through the int-to-double loop comparison, so 1.2
                // replaces two items.
                double maxCount = Math.Min(eligibleItems.Count, count * mult);
                int replaceAmount = 0;

                if (SpawnMultipleItems)
                {
                    double itemCountValue = ItemCount.GetValue(data.Source.Data, data.BaseValues);
                    // The number of items spawned per replaced item is computed once and rounded
                    // up.
                    replaceAmount = (int)Math.Ceiling(itemCountValue * data.Multiplier);
                }

                for (int i = 0; i < maxCount; i++)
                {
                    if (SpawnMultipleItems)
                    {
                        // New items spawn at the old item's position before the old item is
                        // destroyed. ReAddToSpawnlist is passed to DestroyItem.
                        yield return Game.Instance.ClawMachine.AddItemsAtPosition(ReplacementItem, replaceAmount, 0, Upgraded, 
                                eligibleItems[i].transform.position);
                        yield return Game.Instance.ClawMachine.DestroyItem(eligibleItems[i], ReAddToSpawnlist);
                    }
                    else
                    {
                        // In-place mode generates fresh data, optionally keeps the old material,
                        // and changes the existing object's data. KeepItemCollider is forwarded to
                        // ChangeData.
                        PickupItemData newData = ReplacementItem.GenerateData(Upgraded);
                        
                        if (KeepItemMaterial)
                        {
                            newData.Material = eligibleItems[i].Data.Material;
                        }
                        
                        eligibleItems[i].ChangeData(newData, true, KeepItemCollider);
                        // Waits one physics step between replacements.
                        yield return new WaitForFixedUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Changes the material of randomly chosen matching items, skipping items that already have
        /// the target material. The deck display is refreshed once at the end.
        /// </summary>
        [Serializable]
        public class TransmuteItemAction : AbilityAction
        {
            public EffectTarget TargetItems;
            public CalculatedValue ItemCount = new ItemBaseValue();
            public bool UseThisItemMaterial;
            public ItemMaterialSetting Material;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                List<BaseValue> baseValues = data.BaseValues;
                double mult = data.Multiplier;
                Random rnd = data.RandomGenerator;

                // UseThisItemMaterial reads the material of the item passed to Use, so this mode
                // needs a current item.
                ItemMaterialSetting targetMaterial = UseThisItemMaterial ? data.CurrentItem.Material : Material;
                
                List<PickupItem> eligibleItems = Game.Instance.ClawMachine.CurrentItems.Where(c =>
                        TargetItems.IsTarget(c) &&
                        c.Data.Material != targetMaterial)
                    .ToList();

                eligibleItems.Shuffle(rnd);

                double count = ItemCount.GetValue(source.Data, baseValues);

                // As in the other item actions, a fractional count rounds up through the loop
                // comparison and is capped at the eligible count.
                double maxCount = Math.Min(eligibleItems.Count, count * mult);
                
                for (int i = 0; i < maxCount; i++)
                {
                    eligibleItems[i].Data.Material = targetMaterial;
                    yield return new WaitForFixedUpdate();
                }
                
                // Refreshes from Game.Instance.Data.Items after all material changes.
                Game.Instance.ClawMachine.DeckDisplay.RefreshItems(Game.Instance.Data.Items);
            }
        }

        /// <summary>
        /// Heals the chosen target, with an optional crit when a special perk is active.
        /// </summary>
        [Serializable]
        public class HealSetting : AbilityAction
        {
            public CalculatedValue HealAmount = new ItemBaseValue();
            public bool NoCriticalHealingAllowed;

            /// <summary>
            /// Self returns the source. Every other single-target mode picks the candidate with the
            /// most missing health and ignores the First, Last and Random rules. For example,
            /// friends at 30/50 and 45/50 are missing 20 and 5, so the first is chosen.
            /// OrderByDescending is stable, so on a tie the earlier candidate wins.
            /// </summary>
            protected override Combatant ChooseBestTarget(Combatant source, List<BaseValue> baseValues,
                Combatant attacker, List<Combatant> possibleTargets, Random rng)
            {
                if (Target == EAbilityTarget.Self)
                {
                    return source;
                }

                return possibleTargets.OrderByDescending(t => t.Data.MaxHealth - t.Data.Health).FirstOrDefault();
            }

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                List<BaseValue> baseValues = data.BaseValues;
                double mult = data.Multiplier;
                Random rnd = data.RandomGenerator;
                Combatant target = data.Target;

                double healAbilityValue = HealAmount.GetValue(source.Data, baseValues);

                bool isCrit = false;

                // Healing crits need the CriticalHealing perk and a non-enemy source. The chance
                // is the global crit chance plus the source's status-effect bonus, with no
                // per-ability base chance.
                if (!NoCriticalHealingAllowed && source is not Enemy &&
                    Game.HasSpecialPerk(ESpecialPerkEffect.CriticalHealing))
                {
                    double critChance = Game.Instance.Data.CriticalChance +
                                        source.Data.CalculateCritChanceIncreasePercentageFromStatusEffects();

                    if (rnd.Next(0, 100) < critChance)
                    {
                        isCrit = true;
                        healAbilityValue *= Game.Instance.Data.CriticalHealingMultiplier;
                    }
                }

                // The global healing multiplier applies to every source, including enemies. The
                // result is rounded up only after the ability multiplier. Example: 10 healing with
                // a crit multiplier of 1.5 gives 15, a healing multiplier of 1.2 gives 18, and a
                // multiplier of 1 heals 18.
                healAbilityValue *= Game.Instance.Data.HealingMultiplier;

                yield return target.GetHealed(source, Math.Ceiling(healAbilityValue * mult), isCrit, rnd);
            }
        }

        /// <summary>
        /// Adds block, either as an amount or, with Multiply, by scaling the target's current
        /// block.
        /// </summary>
        [Serializable]
        public class IncreaseBlockSetting : AbilityAction
        {
            public CalculatedValue BlockAmount = new ItemBaseValue();
            public bool Multiply;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                List<BaseValue> baseValues = data.BaseValues;
                double mult = data.Multiplier;
                Random rnd = data.RandomGenerator;
                List<ItemEffectData> modifications = data.Modifications;
                Combatant target = data.Target;

                double abilityBlockValue = BlockAmount.GetValue(source.Data, baseValues);

                // Only the additive mode applies IncreaseBlock modifications, which are applied
                // once per effect stack and compound, and the fighter's global BlockMultiplier.
                if (!Multiply)
                {
                    foreach (ItemEffectData itemEffect in modifications)
                    {
                        for (int i = 0; i < itemEffect.Count; i++)
                        {
                            foreach (Modification mod in itemEffect.Setting.ItemModifications)
                            {
                                if (mod is IncreaseBlock increaseBlock)
                                {
                                    abilityBlockValue =
                                        increaseBlock.CalculateBlock(abilityBlockValue, source.Data, baseValues);
                                }
                            }
                        }
                    }

                    if (target is Fighter)
                    {
                        abilityBlockValue *= Game.Instance.Data.BlockMultiplier;
                    }

                    yield return target.IncreaseBlock(source, Math.Ceiling(abilityBlockValue * mult), rnd);
                }
                else
                {
                    double currentBlock = target.Data.Block;
                    // Multiply mode adds the difference that turns the current block into block
                    // times value times multiplier. Block 8 with a value of 2 adds 8, a value of 1
                    // adds nothing, and zero block always adds nothing.
                    double difference = (currentBlock * abilityBlockValue * mult) - currentBlock;

                    yield return target.IncreaseBlock(source, Math.Ceiling(difference), rnd);
                }
            }
        }

        /// <summary>
        /// Adds strength, either as an amount or, with Multiply, by scaling the target's current
        /// strength. No item modifications or global multipliers apply.
        /// </summary>
        [Serializable]
        public class IncreaseStrengthSetting : AbilityAction
        {
            public CalculatedValue StrengthAmount = new ItemBaseValue();
            public bool Multiply;

            /// <summary>
            /// Defers to the base target rules, including removing untargetable pets for enemy
            /// sources.
            /// </summary>
            protected override Combatant ChooseBestTarget(Combatant source, List<BaseValue> baseValues,
                Combatant attacker, List<Combatant> possibleTargets, Random rng)
            {
                return base.ChooseBestTarget(source, baseValues, attacker, possibleTargets, rng);
            }

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                List<BaseValue> baseValues = data.BaseValues;
                double mult = data.Multiplier;
                Random rnd = data.RandomGenerator;
                Combatant target = data.Target;


                double abilityStrengthValue = StrengthAmount.GetValue(source.Data, baseValues);

                if (!Multiply)
                {
                    yield return target.IncreaseStrength(source,
                        Math.Ceiling(abilityStrengthValue * mult),
                        rnd);
                }
                else
                {
                    double currentBlock = target.Data.Strength;
                    // Same scaling as block: strength 4 with a value of 1.5 and a multiplier of 1
                    // gives 6 - 4, which adds 2.
                    double difference = (currentBlock * abilityStrengthValue * mult) - currentBlock;

                    yield return target.IncreaseStrength(source,
                        Math.Ceiling(difference),
                        rnd);
                }
            }
        }

        /// <summary>
        /// Removes status effects from the target, either as a number of stacks or as all stacks.
        /// </summary>
        [Serializable]
        public class RemoveStatusEffectSetting : AbilityAction
        {
            public EStatusEffectFilter Filter;
            public CalculatedValue RemoveAmount = new ItemBaseValue();
            public StatusEffectSetting StatusEffect;
            public StatusEffectSetting[] StatusEffects;
            public bool RemoveAll;
            public bool IgnoreMultiplier;


            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                List<BaseValue> baseValues = data.BaseValues;
                double mult = data.Multiplier;
                Random rnd = data.RandomGenerator;
                Combatant target = data.Target;


                // The amount is evaluated on the source before the multiplier is applied. A result
                // of zero or less removes nothing unless RemoveAll is set.
                double amount = RemoveAmount.GetValue(source.Data, baseValues);

                List<StatusEffectSetting> effects = new List<StatusEffectSetting>();

                // The All* filters copy the settings out of the target's list before any removal,
                // so removing effects does not change the collection being read.
                switch (Filter)
                {
                    case EStatusEffectFilter.SingleEffect:
                        effects.Add(StatusEffect);
                        break;
                    case EStatusEffectFilter.MultipleEffects:
                        effects.AddRange(StatusEffects);
                        break;
                    case EStatusEffectFilter.AllBuffs:
                        effects.AddRange(target.Data.StatusEffects.Where(s => s.Setting.Type == EStatusEffectType.Buff)
                            .Select(s => s.Setting));
                        break;
                    case EStatusEffectFilter.AllDebuffs:
                        effects.AddRange(target.Data.StatusEffects
                            .Where(s => s.Setting.Type == EStatusEffectType.Debuff).Select(s => s.Setting));
                        break;
                    case EStatusEffectFilter.AllEffects:
                        effects.AddRange(target.Data.StatusEffects.Select(s => s.Setting));
                        break;
                }

                // RemoveAll ignores the amount and clears every stack of each listed effect.
                if (RemoveAll)
                {
                    foreach (StatusEffectSetting effect in effects)
                    {
                        yield return target.RemoveStatusEffectAllStacks(effect, rnd);
                    }
                }
                else
                {
                    if (amount > 0)
                    {
                        if (!IgnoreMultiplier)
                        {
                            // Rounded up after scaling. 1 with a multiplier of 1.5 removes 2
                            // stacks of each listed effect.
                            amount = Math.Ceiling(amount * mult);
                        }
                        else
                        {
                            amount = Math.Ceiling(amount);
                        }
                        foreach (StatusEffectSetting effect in effects)
                        {
                            yield return target.RemoveStatusEffect(effect, (int)amount, rnd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies status effects to the target. The stack amount can be computed on the source,
        /// the target or the attacker, and the effect's source can be changed to the player or the
        /// target.
        /// </summary>
        [Serializable]
        public class ApplyStatusEffectSetting : AbilityAction
        {
            public EApplyStatusEffectTarget TargetEffects;
            public CalculatedValue AddAmount = new ItemBaseValue();
            public bool CalculateAddAmountOnTarget;
            public bool CalculateAddAmountOnAttacker;
            public StatusEffectSetting StatusEffect;
            public bool ReplaceExistingStacks;
            public bool PlayerIsSourceOfEffect;
            public bool TargetIsSourceOfEffect;
            public bool Multiply;
            public bool Unavoidable;
            public bool ResetTriggerCount;
            public bool HasMaximumAfterScaling;
            public int Maximum;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                List<BaseValue> baseValues = data.BaseValues;
                double mult = data.Multiplier;
                Random rnd = data.RandomGenerator;
                Combatant target = data.Target;

                CombatantData buffSource = source.Data;

                if (CalculateAddAmountOnTarget)
                {
                    buffSource = target.Data;
                }
                
                // When both amount flags are set, the attacker check runs last and wins. This mode
                // needs data.Attacker to be set.
                if (CalculateAddAmountOnAttacker)
                {
                    buffSource = data.Attacker.Data;
                }

                double addAmount = AddAmount.GetValue(buffSource, baseValues);
                // Rounding uses banker's rounding, so 2.5 stacks become 2. The maximum is applied
                // after this rounding.
                double buffAmount = Math.Round(addAmount * mult);

                if (HasMaximumAfterScaling)
                {
                    buffAmount = Math.Min(buffAmount, Maximum);
                }

                List<StatusEffectSetting> targets = new List<StatusEffectSetting>();

                switch (TargetEffects)
                {
                    case EApplyStatusEffectTarget.SpecificEffect:
                        targets.Add(StatusEffect);
                        break;
                    case EApplyStatusEffectTarget.AllActiveBuffs:
                        // Active-effect modes skip effects marked DontTargetAsRandomBuff, even
                        // when applying to all active buffs or debuffs.
                        targets.AddRange(target.Data.StatusEffects
                            .Where(se => se.Setting.DontTargetAsRandomBuff == false &&
                                         se.Setting.Type == EStatusEffectType.Buff).Select(s => s.Setting));
                        break;
                    case EApplyStatusEffectTarget.AllActiveDebuffs:
                        targets.AddRange(target.Data.StatusEffects
                            .Where(se => se.Setting.DontTargetAsRandomBuff == false &&
                                         se.Setting.Type == EStatusEffectType.Debuff).Select(s => s.Setting));
                        break;
                    case EApplyStatusEffectTarget.RandomNewBuff:
                        // The candidates are every configured status effect marked as usable as a
                        // random buff.
                        targets.AddRange(Configuration.StatusEffects.Where(se => se.CanBeUsedAsRandomBuff));
                        break;
                    case EApplyStatusEffectTarget.RandomActiveBuff:
                        // Picks one random active buff that is not marked CanOnlyBeOneEffect. When
                        // none qualifies, the targets list stays empty and nothing is applied.
                        StatusEffectData targetEffect = target.Data.StatusEffects
                            .Where(se => se.Setting.DontTargetAsRandomBuff == false &&
                                         se.Setting.Type == EStatusEffectType.Buff &&
                                         se.Setting.CanOnlyBeOneEffect == false).RandomOrDefault(rnd);

                        if (targetEffect != null)
                        {
                            targets.Add(targetEffect.Setting);
                        }

                        break;
                    case EApplyStatusEffectTarget.RandomActiveDebuff:
                        StatusEffectData targetEffect2 = target.Data.StatusEffects
                            .Where(se => se.Setting.DontTargetAsRandomBuff == false &&
                                         se.Setting.Type == EStatusEffectType.Debuff &&
                                         se.Setting.CanOnlyBeOneEffect == false).RandomOrDefault(rnd);

                        if (targetEffect2 != null)
                        {
                            targets.Add(targetEffect2.Setting);
                        }

                        break;
                }

                Combatant effectSource = source;

                if (PlayerIsSourceOfEffect)
                {
                    effectSource = Game.Instance.Dungeon.Fighter;
                }

                // TargetIsSourceOfEffect is checked after PlayerIsSourceOfEffect, so it wins when
                // both are set.
                if (TargetIsSourceOfEffect)
                {
                    effectSource = target;
                }

                // Random new buffs are drawn independently, one stack per draw and buffAmount
                // times, so 3 may give three different effects or the same one three times.
                // Multiply does not apply in this mode.
                if (TargetEffects == EApplyStatusEffectTarget.RandomNewBuff)
                {
                    for (int i = 0; i < buffAmount; i++)
                    {
                        StatusEffectSetting chosenTarget = targets.RandomItem(rnd);
                        yield return ApplyEffect(chosenTarget, target, effectSource, 1, false, rnd, Unavoidable,
                            ResetTriggerCount, ReplaceExistingStacks);
                    }
                }
                else
                {
                    // Every other mode applies the full amount to each selected effect.
                    foreach (StatusEffectSetting chosenTarget in targets)
                    {
                        yield return ApplyEffect(chosenTarget, target, effectSource, buffAmount, Multiply, rnd,
                            Unavoidable, ResetTriggerCount, ReplaceExistingStacks);
                    }
                }
            }

            /// <summary>
            /// Applies one effect either as a plain amount or, in multiply mode, as the difference
            /// that scales the current stacks.
            /// </summary>
            private IEnumerator ApplyEffect(StatusEffectSetting effect, Combatant target, Combatant source,
                double amount, bool multiply, Random rnd, bool unavoidable, bool resetTriggerCount,
                bool replaceExistingStacks)
            {
                if (multiply)
                {
                    double currentAmount = target.GetStatusEffectCount(effect);
                    // Example: 4 stacks with an amount of 3 adds 8, leaving 12; an effect the
                    // target lacks (count 0) adds nothing.
                    double difference = (currentAmount * amount) - currentAmount;

                    yield return target.ApplyStatusEffect(source, effect, Math.Round(difference), rnd, unavoidable,
                        resetTriggerCount, replaceExistingStacks);
                }
                else
                {
                    yield return target.ApplyStatusEffect(source, effect, amount, rnd, unavoidable, resetTriggerCount,
                        replaceExistingStacks);
                }
            }
        }

        /// <summary>
        /// Changes a named base value by overwriting, multiplying or adding, checked in that order.
        /// The data multiplier is not applied.
        /// </summary>
        [Serializable]
        public class ModifyBaseValue : AbilityAction
        {
            public CalculatedValue ChangeAmount = new ItemBaseValue();
            public bool ChangeFighterBaseValue;
            public bool OverwriteValue;
            public string BaseValue;
            public bool Multiply;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                List<BaseValue> baseValues = data.BaseValues;


                // The amount is always evaluated on the source with the ability's base values,
                // even when the fighter's base value is the one changed.
                double amount = ChangeAmount.GetValue(source.Data, baseValues);


                // Looks the name up in the ability's base values, or in the fighter's when
                // ChangeFighterBaseValue is set. If no name matches, nothing changes.
                BaseValue value = baseValues.FirstOrDefault(b => b.Name == BaseValue);

                if (ChangeFighterBaseValue)
                {
                    value = Game.Instance.Data.Fighter.BaseValues.FirstOrDefault(b => b.Name == BaseValue);
                }

                if (value != null)
                {
                    if (OverwriteValue)
                    {
                        // The change is made on the matching BaseValue object, so actions that run
                        // later in the same Use and read that list see the new value.
                        value.Value = amount;
                    }
                    else if (Multiply)
                    {
                        value.Value *= amount;
                    }
                    else
                    {
                        value.Value += amount;
                    }
                }

                yield return true;
            }
        }

        /// <summary>
        /// Spawns one or more pets into free slots, removing the last non-permanent pet whenever
        /// the slots are full, and fires spawn triggers for each one.
        /// </summary>
        [Serializable]
        public class SpawnPetAction : AbilityAction
        {
            public PetSetting Pet;
            public CalculatedValue BuffAmount = new ItemBaseValue();
            public bool DontSpawnIfAlreadyHere;
            public CalculatedValue Amount = new ItemBaseValue();
            public bool IsPermanent;
            public bool HasStartEffect;
            public StatusEffectSetting StartBuff;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                List<BaseValue> baseValues = data.BaseValues;
                Random rnd = data.RandomGenerator;

                bool spawn = true;

                // The loop compares an int with this double, so a fractional amount rounds up: 1.5
                // spawns two pets.
                double amount = Amount.GetValue(source.Data, baseValues);

                // The presence check runs once before the loop, so an amount of 2 still spawns two
                // copies when none was present.
                if (DontSpawnIfAlreadyHere && Game.Instance.Dungeon.Pets.Any(p => p.PetData.Setting == Pet))
                {
                    spawn = false;
                }

                if (spawn)
                {
                    for (int i = 0; i < amount; i++)
                    {
                        // When every slot is taken, the last non-permanent pet is removed from the
                        // list, gets OnPetDespawn, and is destroyed. When all pets are permanent,
                        // spawning stops.
                        if (Game.Instance.Dungeon.Pets.Count >= Game.Instance.Data.MaxPetSpots)
                        {
                            Pet lastPet = Game.Instance.Dungeon.Pets.LastOrDefault(p => !p.PetData.IsPermanent);

                            if (lastPet != null)
                            {
                                Game.Instance.Dungeon.Pets.Remove(lastPet);
                                yield return lastPet.ExecuteStatusEffects(AbilityTriggerType.OnPetDespawn, rnd, source);
                                UnityEngine.Object.Destroy(lastPet.gameObject);
                            }
                            else
                            {
                                break;
                            }
                        }

                        PetData petData = Pet.GenerateData();

                        // Takes the lowest free slot index.
                        int position = GetFreePosition();

                        SkinSetting skin = Game.Instance.Data.Fighter.CurrentSkin;
                        PetSkinSetting petSkin = null;

                        // A skin is chosen only when the fighter's current skin defines pet skins
                        // for this pet setting; otherwise null is passed.
                        if (skin != null && skin.PetSkins != null)
                        {
                            var skinSetting = skin.PetSkins.FirstOrDefault(s => s.Pet == petData.Setting);
                            
                            if (skinSetting != null)
                            {
                                petSkin = skinSetting.GetSkin(rnd);
                            }
                        }
                        
                        Pet pet = petData.CreatePet(Game.Instance.Dungeon, position, IsPermanent, petSkin);

                        // Inserting at the slot index keeps the pet list close to slot order; when
                        // the index is past the end, the pet is appended.
                        if (position >= Game.Instance.Dungeon.Pets.Count)
                        {
                            Game.Instance.Dungeon.Pets.Add(pet);
                        }
                        else
                        {
                            Game.Instance.Dungeon.Pets.Insert(position, pet);
                        }

                        Game.Instance.Dungeon.CurrentRoom.PetCountChanged();
                        
                        if (HasStartEffect)
                        {
                            // The start buff is applied as unavoidable, resets trigger counts, and
                            // replaces existing stacks.
                            yield return pet.ApplyStatusEffect(source, StartBuff,
                                Math.Round(BuffAmount.GetValue(source.Data, baseValues)), rnd, unavoidable: true, resetTriggerCount: true,
                                replaceExistingStacks: true);
                        }

                        // OnPetSpawn runs on the source first, then on the new pet, with the
                        // source passed to both.
                        yield return source.ExecuteStatusEffects(AbilityTriggerType.OnPetSpawn, rnd, source);
                        yield return pet.ExecuteStatusEffects(AbilityTriggerType.OnPetSpawn, rnd, source);
                    }
                }
            }

            /// <summary>
            /// Returns the lowest slot in 0 to MaxPetSpots - 1 that no pet occupies. With 3 spots
            /// and pets in slots 0 and 2, it returns 1. First throws InvalidOperationException if
            /// every slot is taken, so callers free a slot first.
            /// </summary>
            private int GetFreePosition()
            {
                List<int> list = new List<int>();

                for (int i = 0; i < Game.Instance.Data.MaxPetSpots; i++)
                {
                    list.Add(i);
                }

                foreach (Pet pet in Game.Instance.Dungeon.Pets)
                {
                    list.Remove(pet.PetData.Position);
                }

                return list.First();
            }
        }

        /// <summary>
        /// Kills or vanishes the target at most once, guarded by AlreadyDied.
        /// </summary>
        [Serializable]
        public class KillAction : AbilityAction
        {
            public bool Vanish;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant target = data.Target;

                if (target.AlreadyDied == false)
                {
                    if (Vanish)
                    {
                        yield return target.Vanish();
                    }
                    else
                    {
                        yield return target.Die();
                    }

                    // The flag is set only after the death or vanish coroutine finishes.
                    target.AlreadyDied = true;
                }
            }
        }
        
        /// <summary>
        /// Makes the source use an enemy claw on the machine. A source that is not an Enemy is
        /// passed as null.
        /// </summary>
        [Serializable]
        public class ClawItemsAction : AbilityAction
        {
            public ClawSetting EnemyClaw;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                Random rnd = data.RandomGenerator;

                yield return Game.Instance.ClawMachine.UseEnemyClaw(source as Enemy, EnemyClaw, rnd);
            }
        }

        /// <summary>
        /// Steals combat items from the claw machine and turns each one into a stolen-item status
        /// effect on the target.
        /// </summary>
        [Serializable]
        public class StealItemAction : AbilityAction
        {
            public StatusEffectSetting StolenItemEffect;
            public CalculatedValue Amount;
            public bool ShowParticleEffect;
            public ParticleSystem Particles;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                // The loop compares an int with this double, so fractional amounts round up, and
                // each pass steals at most one item.
                double amount = Amount.GetValue(data.Source.Data, data.BaseValues);

                for (int i = 0; i < amount; i++)
                {
                    // Prefers combat items of Rare rarity or higher and falls back to any combat
                    // item. When there is no combat item, the pass does nothing.
                    PickupItem item = Game.Instance.ClawMachine.CurrentItems
                        .Where(c => c.Data.Setting.Rarity >= EItemRarity.Rare &&
                                    c.Data.Setting.Type == EPickupItemType.Combat).RandomOrDefault(data.RandomGenerator);

                    if (item == null)
                    {
                        item = Game.Instance.ClawMachine.CurrentItems.Where(d =>
                            d.Data.Setting.Type == EPickupItemType.Combat).RandomOrDefault(data.RandomGenerator);
                    }

                    if (item != null)
                    {
                        // The item's data is kept before the item is removed and destroyed, so it
                        // can be attached to the status effect afterwards.
                        PickupItemData itemData = item.Data;

                        Game.Instance.ClawMachine.RemoveItem(item, false);

                        // Particles play whenever a prefab is assigned. They spawn at the item's
                        // position on the layer above the item's layer.
                        if (Particles != null)
                        {
                            ParticleSystem particles = UnityEngine.Object.Instantiate(Particles, item.transform.position,
                                Quaternion.identity);
                            particles.gameObject.layer = item.gameObject.layer + 1;
                            particles.Play();
                        }

                        UnityEngine.Object.Destroy(item.gameObject);

                        // Applies one unavoidable stack of the stolen-item effect, carrying the
                        // stolen item's data.
                        yield return data.Target.ApplyStatusEffect(data.Source, StolenItemEffect, 1,
                            data.RandomGenerator, true, false, false, itemData);
                    }
                }
            }
        }

        /// <summary>
        /// Spawns one enemy into the lowest free enemy slot, if any, and fires spawn triggers on
        /// the source and then the new enemy.
        /// </summary>
        [Serializable]
        public class SpawnEnemyAction : AbilityAction
        {
            public CalculatedValue BuffAmount = new ItemBaseValue();
            public bool RandomFromDifficulty;
            public EEnemyDifficulty MaxDifficulty;
            public List<EnemySetting> PossibleEnemies;
            public bool HasStartEffect;
            public StatusEffectSetting StartBuff;
            public bool AlwaysShowBuff;

            protected override IEnumerator ExecuteAction(AbilityData data)
            {
                Combatant source = data.Source;
                List<BaseValue> baseValues = data.BaseValues;
                Random rnd = data.RandomGenerator;

                int emptyPos;

                bool canSpawn = GetFreePosition(out emptyPos);

                if (canSpawn)
                {
                    // A random configured enemy is picked first. With RandomFromDifficulty, it is
                    // replaced by any configured enemy at or below MaxDifficulty.
                    EnemySetting spawn = PossibleEnemies.RandomItem(rnd);

                    if (RandomFromDifficulty)
                    {
                        spawn = Configuration.Enemies.Where(e => e.Difficulty <= MaxDifficulty).RandomOrDefault(rnd);
                    }

                    Enemy enemy = Game.Instance.Dungeon.CurrentRoom.SpawnEnemy(spawn, emptyPos);

                    // As with pets, inserting at the slot index keeps the enemy list close to slot
                    // order.
                    if (emptyPos >= Game.Instance.Dungeon.Enemies.Count)
                    {
                        Game.Instance.Dungeon.Enemies.Add(enemy);
                    }
                    else
                    {
                        Game.Instance.Dungeon.Enemies.Insert(emptyPos, enemy);
                    }

                    if (HasStartEffect)
                    {
                        yield return enemy.ApplyStatusEffect(source, StartBuff,
                            Math.Round(BuffAmount.GetValue(source.Data, baseValues)), rnd);
                    }

                    yield return source.ExecuteStatusEffects(AbilityTriggerType.OnEnemySpawn, rnd, source);
                    yield return enemy.ExecuteStatusEffects(AbilityTriggerType.OnEnemySpawn, rnd, source);
                }
            }

            /// <summary>
            /// Enemy slots are fixed at 0 to 2. Returns the lowest free slot, or false with -1 when
            /// all three are taken.
            /// </summary>
            private bool GetFreePosition(out int position)
            {
                List<int> list = new List<int>();

                for (int i = 0; i < 3; i++)
                {
                    list.Add(i);
                }

                foreach (Enemy enemy in Game.Instance.Dungeon.Enemies)
                {
                    list.Remove(enemy.EnemyData.Position);
                }

                if (list.Any())
                {
                    position = list.First();
                    return true;
                }

                position = -1;
                return false;
            }
        }


        public bool DoNotMirror;

        /// <summary>
        /// Each action block starts with a default instance. Use still checks every block for null
        /// before reading Enabled.
        /// </summary>
        public DamageSetting Damage = new DamageSetting();
        public HealSetting Heal = new HealSetting();
        public IncreaseBlockSetting Block = new IncreaseBlockSetting();
        public IncreaseStrengthSetting Strength = new IncreaseStrengthSetting();
        public ApplyStatusEffectSetting ApplyStatusEffect = new ApplyStatusEffectSetting();
        public RemoveStatusEffectSetting RemoveStatusEffect = new RemoveStatusEffectSetting();
        public AddItemSetting AddItem = new AddItemSetting();
        public DestroyItemSetting DestroyItems = new DestroyItemSetting();
        public SetWaterLevel ChangeWater = new SetWaterLevel();
        public AddCurrency GiveCurrency = new AddCurrency();
        public RemoveCurrency SpendCurrency = new RemoveCurrency();
        public ApplyItemEffect ApplyEffect = new ApplyItemEffect();
        public ReplaceClaw ChangeClaw = new ReplaceClaw();
        public AddClawSetting AddClaw = new AddClawSetting();
        public ModifyBaseValue ChangeBaseValue = new ModifyBaseValue();
        public ReplaceItemAction ReplaceItems = new ReplaceItemAction();
        public SpawnPetAction SpawnPet = new SpawnPetAction();
        public SpawnEnemyAction SpawnEnemy = new SpawnEnemyAction();
        public StealItemAction StealItem = new StealItemAction();
        public KillAction Kill = new KillAction();
        public ClawItemsAction ClawItems = new ClawItemsAction();
        public TransmuteItemAction TransmuteItems = new TransmuteItemAction();

        
        /// <summary>
        /// These statics are shared by every ability. The current target is set just before an
        /// action runs on a combatant, and the previous target just after. Failing to find a single
        /// target clears the previous target.
        /// </summary>
        private static Combatant _previousTarget;
        private static Combatant _currentTarget;

        public static Combatant GetPreviousTarget()
        {
            return _previousTarget;
        }
        
        public static Combatant GetCurrentTarget()
        {
            return _currentTarget;
        }

        /// <summary>
        /// Base for every action block. Execute resolves targets and runs ExecuteAction once per
        /// target; subclasses supply the effect and can override target choice.
        /// </summary>
        [Serializable]
        public abstract class AbilityAction
        {
            public bool Enabled;

            public EAbilityTarget Target;
            public bool TargetFriendlies;
            public bool SkipUntargetablePets;
            public bool ExcludeSelf;

            private bool ShowPetToggle => Target == EAbilityTarget.Everyone || TargetFriendlies;
            private bool ShowFriendToggle => Target == EAbilityTarget.AllTargets ||
                                             Target == EAbilityTarget.FirstTarget ||
                                             Target == EAbilityTarget.RandomTarget ||
                                             Target == EAbilityTarget.LastTarget;

            public IEnumerator Execute(AbilityData data)
            {
                EAbilityTarget target = Target;

                // With the SpikesDealAreaDamage perk, a fighter's spikes status effect hits all
                // targets, whatever the action's configured target is.
                if (data.Source is Fighter && data.CurrentStatusEffect != null && data.CurrentStatusEffect.Setting.IsSpikes)
                {
                    if (Game.HasSpecialPerk(ESpecialPerkEffect.SpikesDealAreaDamage))
                    {
                        target = EAbilityTarget.AllTargets;
                    }
                }

                List<Combatant> possibleTargets = new List<Combatant>();

                // Everyone lists friends then enemies; TargetFriendlies lists friends only;
                // everything else lists enemies only.
                if (target == EAbilityTarget.Everyone)
                {
                    possibleTargets.AddRange(data.Friends);
                    possibleTargets.AddRange(data.Enemies);
                }
                else if (TargetFriendlies)
                {
                    possibleTargets.AddRange(data.Friends);
                }
                else
                {
                    possibleTargets.AddRange(data.Enemies);
                }

                // The multi-target path writes each candidate into the shared data before running
                // the action on it. An empty candidate list runs nothing and leaves both statics
                // unchanged.
                if (target == EAbilityTarget.AllTargets || target == EAbilityTarget.Everyone)
                {
                    foreach (Combatant t in possibleTargets)
                    {
                        if (ExcludeSelf)
                        {
                            if (t == data.Source)
                            {
                                continue;
                            }
                        }

                        // Pets flagged CannotBeTargetedByEnemies are skipped when the source is an
                        // enemy or when SkipUntargetablePets is set.
                        if (data.Source is Enemy || SkipUntargetablePets)
                        {
                            Pet pet = t as Pet;

                            if (pet != null && pet.PetData.Setting.CannotBeTargetedByEnemies)
                            {
                                continue;
                            }
                        }
                        

                        data.Target = t;
                        _currentTarget = t;
                        yield return ExecuteAction(data);
                        _previousTarget = t;
                    }
                }
                else
                {
                    // The single-target path never reaches here for AllTargets or Everyone.
                    // ChooseBestTarget may remove candidates from this local list.
                    var bestTarget = ChooseBestTarget(data.Source, data.BaseValues, data.Attacker, possibleTargets,
                        data.RandomGenerator);

                    data.Target = bestTarget;
                    
                    if (bestTarget != null)
                    {
                        _currentTarget = bestTarget;
                        yield return ExecuteAction(data);
                        _previousTarget = bestTarget;
                    }
                    else
                    {
                        // Clearing the previous target keeps a later PreviousTarget action from
                        // reusing an older combatant.
                        _previousTarget = null;
                    }
                }
            }

            protected abstract IEnumerator ExecuteAction(AbilityData data);

            /// <summary>
            /// Reads the configured Target, not the spikes override. Self, Attacker and Fighter
            /// ignore the candidate list; any mode without a case returns the source.
            /// </summary>
            protected virtual Combatant ChooseBestTarget(Combatant source, List<BaseValue> baseValues,
                Combatant attacker, List<Combatant> possibleTargets, Random rng)
            {
                if (source is Enemy)
                {
                    possibleTargets.RemoveAll(t => t is Pet p && p.PetData.Setting.CannotBeTargetedByEnemies);
                }

                switch (Target)
                {
                    case EAbilityTarget.Self:
                        return source;
                    case EAbilityTarget.FirstTarget:
                        // With the AttackFarthestEnemy perk, a fighter's first-target action takes
                        // the last candidate instead.
                        if (source is Fighter && Game.HasSpecialPerk(ESpecialPerkEffect.AttackFarthestEnemy))
                        {
                            return possibleTargets.LastOrDefault();
                        }
                        else
                        {
                            return possibleTargets.FirstOrDefault();
                        }
                    case EAbilityTarget.RandomTarget:
                        return possibleTargets.RandomItem(rng);
                    case EAbilityTarget.LastTarget:
                        return possibleTargets.LastOrDefault();
                    case EAbilityTarget.Attacker:
                        // An untargetable attacking pet is refused only for damage and
                        // status-effect actions; other actions still target it. A null attacker
                        // means no target, and the action is skipped.
                        if (attacker is Pet p)
                        {
                            if (this is DamageSetting || this is ApplyStatusEffectSetting)
                            {
                                if (p.PetData.Setting.CannotBeTargetedByEnemies)
                                {
                                    return null;
                                }
                            }
                        }
                        
                        return attacker;
                    case EAbilityTarget.Fighter:
                        return Game.Instance.Dungeon.Fighter;
                    case EAbilityTarget.PreviousTarget:
                        // A previous target that has died yields no target.
                        if (_previousTarget != null && !_previousTarget.IsDead)
                        {
                            return _previousTarget;
                        }
                        else
                        {
                            return null;
                        }
                }

                return source;
            }
        }
        
        /// <summary>
        /// Plays one sound based on which blocks are enabled, in this priority: attack, block,
        /// debuff, heal, then buff. Multiply-mode block counts as a buff.
        /// </summary>
        public void PlaySoundEffect(Combatant source)
        {
            if (source == null)
            {
                return;
            }

            bool hasDamageAttack = Damage.Enabled && Damage.Target != EAbilityTarget.Self;
            bool hasDebuff = ApplyStatusEffect.Enabled && ApplyStatusEffect.Target != EAbilityTarget.Self && !ApplyStatusEffect.TargetFriendlies;
            bool hasHeal = Heal.Enabled;
            bool hasBlock = Block.Enabled && !Block.Multiply;
            bool isSelfDamage = Damage.Enabled && Damage.Target == EAbilityTarget.Self;
            
            if (hasDamageAttack)
            {
                AudioSystem.PlaySoundEffect(
                    Configuration.AudioSettings.AttackSound, source.transform.position);
                return;
            }

            if (hasBlock)
            {
                AudioSystem.PlaySoundEffect(
                    Configuration.AudioSettings.IncreaseBlockSound, source.transform.position);
                return;
            }

            if (hasDebuff)
            {
                AudioSystem.PlaySoundEffect(
                    Configuration.AudioSettings.DebuffSound, source.transform.position);
                return;
            }
            
            if (hasHeal)
            {
                AudioSystem.PlaySoundEffect(
                    Configuration.AudioSettings.HealSound, source.transform.position);
                return;
            }

            // The buff sound is the fallback even when no listed block is enabled. Only an ability
            // whose damage targets the source itself, and that matches no earlier branch, plays
            // nothing.
            if (isSelfDamage == false)
            {
                AudioSystem.PlaySoundEffect(
                    Configuration.AudioSettings.BuffSound, source.transform.position);
            }
        }

        /// <summary>
        /// Packs the call's arguments into one AbilityData shared by every action block, then runs
        /// each enabled block in turn. Each block reassigns data.Target.
        /// </summary>
        public IEnumerator Use(Combatant combatant,
            List<BaseValue> baseValues, List<Combatant> enemies, List<Combatant> friends,
            List<ItemEffectData> modifications, Combatant attacker, Random rnd, double multiplier = 1,
            Combatant statusEffectSource = null, StatusEffectData statuseffect = null, PickupItemData item = null)
        {
            // A null modification list becomes an empty one, so the damage and block loops can
            // iterate it without checks.
            modifications ??= new List<ItemEffectData>();

            AbilityData data = new AbilityData();

            data.Source = combatant;
            data.BaseValues = baseValues;
            data.Enemies = enemies;
            data.Friends = friends;
            data.Modifications = modifications;
            data.Attacker = attacker;
            data.RandomGenerator = rnd;
            data.Multiplier = multiplier;
            data.StatusEffectSource = statusEffectSource;
            data.CurrentStatusEffect = statuseffect;
            data.CurrentItem = item;

            // The order is fixed: damage, block, strength, heal, status effects, items, liquid,
            // currency, item effects, claw, base values, replacement, spawns, theft, claw
            // queueing, kill, enemy claw and transmutation. Each block finishes before the next
            // starts, so for example a kill happens after the damage and healing of the same use.
            if (Damage != null && Damage.Enabled)
            {
                yield return Damage.Execute(data);
            }

            if (Block != null && Block.Enabled)
            {
                yield return Block.Execute(data);
            }

            if (Strength != null && Strength.Enabled)
            {
                yield return Strength.Execute(data);
            }

            if (Heal != null && Heal.Enabled)
            {
                yield return Heal.Execute(data);
            }

            if (ApplyStatusEffect != null && ApplyStatusEffect.Enabled)
            {
                yield return ApplyStatusEffect.Execute(data);
            }

            if (RemoveStatusEffect != null && RemoveStatusEffect.Enabled)
            {
                yield return RemoveStatusEffect.Execute(data);
            }

            if (AddItem != null && AddItem.Enabled)
            {
                yield return AddItem.Execute(data);
            }

            if (DestroyItems != null && DestroyItems.Enabled)
            {
                yield return DestroyItems.Execute(data);
            }

            if (ChangeWater != null && ChangeWater.Enabled)
            {
                yield return ChangeWater.Execute(data);
            }

            if (GiveCurrency != null && GiveCurrency.Enabled)
            {
                yield return GiveCurrency.Execute(data);
            }

            if (SpendCurrency != null && SpendCurrency.Enabled)
            {
                yield return SpendCurrency.Execute(data);
            }

            if (ApplyEffect != null && ApplyEffect.Enabled)
            {
                yield return ApplyEffect.Execute(data);
            }

            if (ChangeClaw != null && ChangeClaw.Enabled)
            {
                yield return ChangeClaw.Execute(data);
            }

            if (ChangeBaseValue != null && ChangeBaseValue.Enabled)
            {
                yield return ChangeBaseValue.Execute(data);
            }

            if (ReplaceItems != null && ReplaceItems.Enabled)
            {
                yield return ReplaceItems.Execute(data);
            }

            if (SpawnPet != null && SpawnPet.Enabled)
            {
                yield return SpawnPet.Execute(data);
            }

            if (SpawnEnemy != null && SpawnEnemy.Enabled)
            {
                yield return SpawnEnemy.Execute(data);
            }

            if (StealItem != null && StealItem.Enabled)
            {
                yield return StealItem.Execute(data);
            }

            if (AddClaw != null && AddClaw.Enabled)
            {
                yield return AddClaw.Execute(data);
            }

            if (Kill != null && Kill.Enabled)
            {
                yield return Kill.Execute(data);
            }

            if (ClawItems != null && ClawItems.Enabled)
            {
                yield return ClawItems.Execute(data);
            }

            if (TransmuteItems != null && TransmuteItems.Enabled)
            {
                yield return TransmuteItems.Execute(data);
            }
        }
    }
}
