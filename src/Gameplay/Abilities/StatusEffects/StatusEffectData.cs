/*
 * Holds one applied status effect on a combatant: its setting, a per-instance copy of base values,
 * a non-negative stack Amount, the source combatant and an optional item that supplies name and
 * icon. Tick drives it: for each of the setting's AbilityTriggers that matches the trigger, it
 * runs the abilities and then reduces, keeps or removes the effect. Pets, fire perks and poison
 * kills get special rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Combatants;
using Gameplay.Enemies;
using Gameplay.Fighters;
using Gameplay.Items.Data;
using Gameplay.Pets;
using Gameplay.Values;
using static Platforms.Runtime;
using UnityEngine;
using Utils;
using Random = System.Random;

namespace Gameplay.Abilities.StatusEffects
{
    public class StatusEffectData
    {
        internal StatusEffectSetting Setting;
        public List<BaseValue> BaseValues = new List<BaseValue>();
        public double Amount;
        public double PreviousAmount;
        public int TriggerCount;
        public Combatant Source;
        internal bool UpdateDisplay;
        public PickupItemData Item;

        /// <summary>
        /// Resets TriggerCount and copies the setting's base values, so changes made through this
        /// instance leave the shared setting untouched.
        /// </summary>
        public void Init(StatusEffectSetting setting, double amount, Combatant source)
        {
            Setting = setting;
            Amount = amount;
            Source = source;
            TriggerCount = 0;
            InitBaseValues(setting.BaseValues);
        }

        /// <summary>
        /// Builds new BaseValue objects field by field instead of sharing the setting's objects; an
        /// empty list gives no values.
        /// </summary>
        public void InitBaseValues(List<BaseValue> startValues)
        {
            BaseValues = new List<BaseValue>();

            foreach (var baseValue in startValues)
            {
                var newValue = new BaseValue();
                newValue.Name = baseValue.Name;
                newValue.Value = baseValue.Value;
                newValue.Persistent = baseValue.Persistent;
                BaseValues.Add(newValue);
            }
        }

        /// <summary>
        /// An attached item's name wins over the setting's name; icon and color below follow the
        /// same rule.
        /// </summary>
        public string GetName()
        {
            if (Item != null)
                return Item.GetName();
            
            return Setting.Name.ToString();
        }
        
        public string GetDescription()
        {
            string description = Setting.GetDescription();
            // Fills the Amount placeholder with a compact number string after the setting has
            // filled its own base value placeholders.
            LocaHelper.ApplyParameters(ref description, ("Amount", Amount.ToCompactNumberString()));
            
            return description;
        }

        public Sprite GetIcon()
        {
            if (Item != null)
            {
                // A generator seeded from the item's Seed gives the same sequence every time.
                // GetColor runs first with its result dropped, so any draws it makes come before
                // GetImage's.
                var seed = new Random(Item.Seed);
                Item.Setting.GetColor(seed);
                return Item.Setting.GetImage(seed);
            }

            return Setting.Icon;
        }

        public Color GetIconColor()
        {
            if (Item != null)
            {
                var seed = new Random(Item.Seed);
                return Item.Setting.GetColor(seed);
            }

            return Color.white;
        }

        /// <summary>
        /// All three setters clamp at zero, so Amount 3 reduced by 5 becomes 0, not -2.
        /// </summary>
        public void IncreaseAmount(double amount)
        {
            Amount += amount;
            Amount = Math.Max(Amount, 0);
        }

        public void SetAmount(double amount)
        {
            Amount = amount;
            Amount = Math.Max(Amount, 0);
        }
        
        public void ReduceAmount(double amount)
        {
            Amount -= amount;
            Amount = Math.Max(Amount, 0);
        }

        /// <summary>
        /// Runs the abilities of every AbilityTrigger whose Trigger matches, in list order, with
        /// the removal logic after each one.
        /// </summary>
        public IEnumerator Tick(Combatant combatant, AbilityTriggerType trigger, List<Combatant> enemies, List<Combatant> friends, Random rnd, Combatant attacker = null)
        {
            // Captured before anything runs, so the poison check at the end can tell a death
            // during this tick from an earlier one.
            bool wasAlive = !combatant.IsDead;
            
            foreach (var ability in Setting.Abilities.Where(a => a.Trigger == trigger))
            {
                // Overwritten for each matching trigger, so after the loop it holds the last one's
                // flag.
                UpdateDisplay = ability.DisplayEffectImage;
                
                foreach (var instruction in ability.Abilities)
                {
                    // Abilities get at least 1 as their amount: Amount 0 or 0.4 acts as 1, and
                    // Amount 3 acts as 3.
                    yield return instruction.Use(combatant, BaseValues, enemies, friends, null, attacker, rnd, Math.Max(1, Amount), Source, this);
                }
                
                // Each matching trigger of a fire effect on an enemy fires OnDealingFireDamage
                // across all combatants.
                if (Setting.IsFire)
                {
                    if (combatant is Enemy)
                    {
                        yield return Combatant.ExecuteStatusEffectsOnAll(AbilityTriggerType.OnDealingFireDamage, rnd);
                    }
                }

                // Counts processed triggers since Init, across ticks; the multi-trigger removal
                // rule below compares against it.
                TriggerCount++;

                // ReduceAmountOnTrigger takes precedence; when it is set, RemoveOnTrigger is not
                // consulted.
                if (ability.ReduceAmountOnTrigger)
                {
                    var amount = ability.ReduceAmount.GetValue(combatant.Data, BaseValues);
                    yield return combatant.RemoveStatusEffect(this, amount, rnd);
                }
                
                else if (ability.RemoveOnTrigger)
                {
                    // Pet-sourced effects, and Fighter fire under PersistentFire, never lose all
                    // stacks here. Instead, if Amount has not fallen below PreviousAmount, that
                    // much is removed and Amount is recorded. On the first trigger with Amount 5,
                    // PreviousAmount is 0, so nothing is removed and 5 is recorded. On a later
                    // trigger with Amount 8, 8 ≥ 5, so 5 is removed.
                    bool remove = true;

                    if (Source is Pet || ((Source is Fighter && Setting.IsFire && Game.HasSpecialPerk(Gameplay.Items.Settings.ESpecialPerkEffect.PersistentFire))))
                    {
                        remove = false;
                        if (PreviousAmount > 0 && Amount >= PreviousAmount)
                        {
                            yield return combatant.RemoveStatusEffect(this, PreviousAmount, rnd);
                        }
                        PreviousAmount = Amount; 
                    }

                    // With a required count of 3, the first and second triggers keep the effect
                    // and the third removes it; this rule can only veto removal, never force it.
                    if (ability.RequiresMultipleTriggersToRemove)
                    {
                        if(TriggerCount < ability.TriggerCount)
                            remove = false;
                    }

                    if (remove)
                    {
                        // Soaked is applied before the stacks are removed, while Amount is still
                        // set: two TurnFireToWater perks and Amount 4 give 2 × 4 × 3 = 24.
                        if (Setting.IsFire && Game.HasSpecialPerk(Gameplay.Items.Settings.ESpecialPerkEffect.TurnFireToWater))
                        {
                            var turneCount = Game.GetAllSpecialPerks(Gameplay.Items.Settings.ESpecialPerkEffect.TurnFireToWater).Count;
                            yield return combatant.ApplyStatusEffect(combatant, Configuration.SoakedEffect, turneCount * Amount * 3, rnd);
                        }
                        
                        yield return combatant.RemoveStatusEffectAllStacks(this, rnd);
                    }
                }

                
            }

            // Fires OnEnemyDiedFromPoison only for a poison effect on an enemy that was alive at
            // the start of this tick and is dead now.
            if (combatant is Enemy && wasAlive && Setting.IsPoison)
            {
                if (combatant.IsDead)
                    yield return Combatant.ExecuteStatusEffectsOnAll(AbilityTriggerType.OnEnemyDiedFromPoison, rnd);
            }
        }
    }
}
