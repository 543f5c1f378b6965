/*
 * Serializable combat state for one combatant: health, block, strength, status effects and a list
 * of named base values. Each Calculate method filters StatusEffects by one special effect and sums
 * each effect's configured value times its Amount, evaluated with this combatant and the effect's
 * own base values. Most of them then bound the total. InitBaseValues builds fresh copies of the
 * start values. Save and LoadInternal write and read the numeric fields and base values in one
 * fixed order that must stay matched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gameplay.Abilities.StatusEffects;
using Gameplay.Enemies.Data;
using Gameplay.Items.Settings;
using Gameplay.Values;
using Lean.Pool;

namespace Gameplay.Combatants
{
    [Serializable]
    public class CombatantData
    {
        public double Health;
        public double MaxHealth;

        public double Block;
        public double Strength;

        public List<StatusEffectData> StatusEffects;
        public AttackData LastAttack;

        public List<BaseValue> BaseValues;
        public bool HasDied;

        internal bool HasStatusEffect(ESpecialStatusEffect specialEffect, out StatusEffectData effect)
        {
            // Returns the first matching effect, and later effects with the same special effect
            // are ignored; when none matches, effect is null and the result is false.
            effect = StatusEffects.FirstOrDefault(s => s.Setting.SpecialEffect == specialEffect);
            
            return effect != null;
        }

        internal double CalculateDamageReductionPercentageFromStatusEffects()
        {
            // Clamped to 0–100 as a percentage: one effect worth 30 with Amount 4 sums to 120 and
            // returns 100, and an empty list sums to 0.
            return Math.Clamp(StatusEffects.Where(s => s.Setting.SpecialEffect == ESpecialStatusEffect.ReduceDamageDealt)
                    .Sum(i => i.Setting.DamageReductionPercentage.GetValue(this, i.BaseValues) * i.Amount), 0, 100);
        }
        
        internal double CalculateDamageIncreasePercentageFromStatusEffects()
        {
            // Increase totals are floored at 0 but have no upper cap, so they may go past 100.
            return Math.Max(StatusEffects.Where(s => s.Setting.SpecialEffect == ESpecialStatusEffect.IncreaseDamageDealt)
                .Sum(i => i.Setting.DamageDealtIncreasePercentage.GetValue(this, i.BaseValues) * i.Amount), 0);
        }
        
        internal double CalculateCritChanceIncreasePercentageFromStatusEffects()
        {
            return Math.Max(StatusEffects.Where(s => s.Setting.SpecialEffect == ESpecialStatusEffect.IncreaseCritChance)
                .Sum(i => i.Setting.CritChanceIncrease.GetValue(this, i.BaseValues) * i.Amount), 0);
        }
        
        internal double CalculateLuckyChanceIncreasePercentageFromStatusEffects()
        {
            return Math.Max(StatusEffects.Where(s => s.Setting.SpecialEffect == ESpecialStatusEffect.IncreaseLuckyChance)
                .Sum(i => i.Setting.LuckyChanceIncrease.GetValue(this, i.BaseValues) * i.Amount), 0);
        }
        
        internal double CalculateDamageTakenPercentageIncreaseFromStatusEffects()
        {
            double result = StatusEffects.Where(s => s.Setting.SpecialEffect == ESpecialStatusEffect.IncreaseDamageTaken)
                .Sum(i => i.Setting.DamageTakenIncreasePercentage.GetValue(this, i.BaseValues) * i.Amount);

            // With the perk active and this object being an EnemyData, each frost effect adds its
            // Amount times FrostDamageIncrease, whatever its special effect is. For example, frost
            // amounts 2 and 3 with FrostDamageIncrease 5 add 25.
            if (Game.HasSpecialPerk(ESpecialPerkEffect.FrostIncreasesDamage) && this is EnemyData eData)
            {
                double frost = StatusEffects.Where(s => s.Setting.IsFrost)
                    .Sum(i => i.Amount) * Game.Instance.Data.FrostDamageIncrease;
                
                result += frost;
            }
            
            
            // The floor at 0 applies after the frost bonus has been added.
            return Math.Max(result, 0);
        }
        
        internal double CalculateAttackDamageIncreaseFromStatusEffects()
        {
            return Math.Max(StatusEffects.Where(s => s.Setting.SpecialEffect == ESpecialStatusEffect.IncreaseAttackDamage)
                .Sum(i => i.Setting.AbsoluteAttackDamageIncrease.GetValue(this, i.BaseValues) * i.Amount), 0);
        }
        
        internal double CalculateAttackDamageDecreaseFromStatusEffects()
        {
            return Math.Max(StatusEffects.Where(s => s.Setting.SpecialEffect == ESpecialStatusEffect.DecreaseAttackDamage)
                .Sum(i => i.Setting.AbsoluteAttackDamageDecrease.GetValue(this, i.BaseValues) * i.Amount), 0);
        }
        
        internal double CalculateMissChanceFromStatusEffects()
        {
            // Unlike the other totals, this sum is neither clamped nor floored.
            return StatusEffects.Where(s => s.Setting.SpecialEffect == ESpecialStatusEffect.IncreaseMissChance)
                .Sum(i => i.Setting.MissChance.GetValue(this, i.BaseValues) * i.Amount);
        }
        
        public void InitBaseValues(List<BaseValue> startValues)
        {
            HasDied = false;
            
            // A new list of new BaseValue objects with Name, Value and Persistent copied, so
            // replacing entries here leaves the objects in startValues untouched.
            BaseValues = new List<BaseValue>();

            foreach (BaseValue startValue in startValues)
            {
                BaseValue data = new BaseValue();
                data.Name = startValue.Name;
                data.Value = startValue.Value;
                data.Persistent = startValue.Persistent;
                
                BaseValues.Add(data);
            }
        }
        
        /// <summary>
        /// Writes in this order: Health, MaxHealth, Block, Strength, the base value count, then
        /// each value. LoadInternal reads the same order, and StatusEffects, LastAttack and HasDied
        /// are not written.
        /// </summary>
        public virtual void Save(BinaryWriter writer)
        {
            writer.Write(Health);
            writer.Write(MaxHealth);
            writer.Write(Block);
            writer.Write(Strength);

            writer.Write(BaseValues.Count);
            foreach (BaseValue value in BaseValues)
            {
                value.Save(writer);
            }
        }

        public virtual void LoadInternal(BinaryReader reader, uint version)
        {
            Health = reader.ReadDouble();
            MaxHealth = reader.ReadDouble();
            Block = reader.ReadDouble();
            Strength = reader.ReadDouble();

            // Replaces BaseValues entirely rather than merging, and passes version on to each
            // BaseValue.Load.
            BaseValues = new List<BaseValue>();
            // The count comes before the entries, matching Save, and it sets how many values are
            // read.
            int valueCount = reader.ReadInt32();
            for (int i = 0; i < valueCount; i++)
            {
                BaseValue value = new BaseValue();
                value.Load(reader, version);
                BaseValues.Add(value);
            }
            
        }
    }
}
