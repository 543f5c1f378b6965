/*
 * Builds numeric formulas as trees of CalculatedValue nodes that each return a double from
 * GetValue(data, baseValues). Leaf nodes read a constant, a named base value, a combatant or
 * player stat, or counts and totals taken from the Game.Instance singleton (deck, claw machine,
 * dungeon enemies, currency, last attack). Operator nodes such as Add, Clamp and IfElse call
 * GetValue on their child nodes with the same data and baseValues, so one evaluation walks the
 * whole tree depth first. Many leaves return 0 when their lookup finds nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Gameplay.Abilities;
using Gameplay.Combatants;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Platforms;
using UnityEngine;
using Utils;


namespace Gameplay.Values;

/// <summary>
/// data is the combatant the formula is evaluated for and baseValues the named values looked up by
/// ItemBaseValue; a node may ignore either, and some read game state instead.
/// </summary>
public abstract class CalculatedValue
{
    public abstract double GetValue(CombatantData data, List<BaseValue> baseValues);
}

public class Number : CalculatedValue
{
    /// <summary>
    /// Stored as float and widened to double on return, so for example 0.1 comes back as
    /// 0.100000001490116.
    /// </summary>
    public float Value;
    
    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        return Value;
    }
}

public class ItemBaseValue : CalculatedValue
{
    public string ValueName;
    
    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // The first entry with a matching name wins if names repeat, and a missing name gives 0;
        // baseValues must not be null, as FirstOrDefault throws on a null source.
        BaseValue baseValue = baseValues.FirstOrDefault((b) => b.Name == ValueName);
        if (baseValue != null)
        {
            return baseValue.Value;
        }

        return 0.0;
    }
}

public class FighterBaseValue : CalculatedValue
{
    public string ValueName;
    
    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // Ignores the baseValues argument and looks the name up in the fighter's base values from
        // game data instead, with the same first-match rule and 0 fallback.
        BaseValue baseValue = Game.Instance.Data.Fighter.BaseValues.FirstOrDefault((b) => b.Name == ValueName);

        if (baseValue != null)
        {
            return baseValue.Value;
        }

        return 0.0;
    }
}

public class CombatantStat : CalculatedValue
{
    [System.Serializable]
    public enum ECombatantStats
    {
        Block,
        Strength,
        MaxHealth,
        CurrentHealth,
    }

    public bool TakeFighterStat;
    public ECombatantStats Stat;
    
    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // With TakeFighterStat the passed data is replaced by the dungeon fighter's data;
        // otherwise data must be non-null for any listed stat.
        if (TakeFighterStat)
        {
            data = Game.Instance.Dungeon.Fighter.FighterData;
        }

        switch(Stat)
        {
            case ECombatantStats.Block: return data.Block;
            case ECombatantStats.Strength: return data.Strength;
            // Health values are rounded up, so 12.3 health reads as 13 and 0.2 reads as 1.
            case ECombatantStats.MaxHealth: return System.Math.Ceiling(data.MaxHealth);
            case ECombatantStats.CurrentHealth: return System.Math.Ceiling(data.Health);
            default: return 0.0;
        }
    }
}

public class CountOfItemsInDeck : CalculatedValue
{
    /// <summary>
    /// Defaults to false, so by default every copy in the deck is counted.
    /// </summary>
    public bool OnlyCountDistinctItems = false;
    public bool IncludeStartingItems;
    
    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        if (OnlyCountDistinctItems)
        {
            // Distinct works on the settings, so a deck with two copies of one item and one of
            // another gives 2 here but 3 below; starting items are left out unless
            // IncludeStartingItems is set.
            return Game.Instance.Data.Items.Where(i => i.Setting.Type == EPickupItemType.Item && (IncludeStartingItems || !i.IsStartingItem)).Select(x => x.Setting).Distinct().Count();
        }
        return Game.Instance.Data.Items.Count(i => i.Setting.Type == EPickupItemType.Item && (IncludeStartingItems || !i.IsStartingItem));
    }
}

public class NumberOfTransmutedItemsInDeck : CalculatedValue
{
    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        return Game.Instance.Data.Items.Count(i => i.Setting.Type == EPickupItemType.Item && i.HasBeenTransmuted());
    }
}

public class NumberOfUpgradedItemsInDeck : CalculatedValue
{
    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // An item that was both upgraded and crafted counts once.
        return Game.Instance.Data.Items.Count(i => i.Setting.Type == EPickupItemType.Item && (i.HasBeenUpgraded || i.WasCrafted));
    }
}

public class ItemCount : CalculatedValue
{
    /// <summary>
    /// Used when MultipleFilters is false; Filters is used only when it is true.
    /// </summary>
    public EffectTarget Filter = new EffectTarget();
    public List<EffectTarget> Filters = new List<EffectTarget>();
    public bool MultipleFilters = false;
    
    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        if (MultipleFilters)
        {
            // An item counts only if every filter in Filters matches it; with an empty list
            // TrueForAll returns true, so every current item counts.
            return Game.Instance.ClawMachine.CurrentItems.Count(c => Filters.TrueForAll(f => f.IsTarget(c)));
        }
        return Game.Instance.ClawMachine.CurrentItems.Count(c => Filter.IsTarget(c));
    }
}

public class CollectedItemCount : CalculatedValue
{
    public EffectTarget Filter = new EffectTarget();

    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // Counts over all collected items, tested by their ItemData rather than by the current
        // claw machine items that ItemCount uses.
        return Game.Instance.ClawMachine.CollectedItemDisplay.AllCollectedItems.Count(c => Filter.IsTarget(c.ItemData));
    }
}


public class ClawMachineStat : CalculatedValue
{
    [System.Serializable]
    public enum EClawMachineStats
    {
        NumberOfItemsThisTurn,
        WaterLevel,
        CollectedFluffThisTurn,
        NumberOfIdenticalItemsThisTurn,
        HauntedItemsCollectedThisTurn,
    }

    public EClawMachineStats Stat;
    
    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        switch(Stat)
        {
            case EClawMachineStats.CollectedFluffThisTurn: return Game.Instance.ClawMachine.CollectedFluffThisTurn;
            case EClawMachineStats.NumberOfItemsThisTurn: return Game.Instance.ClawMachine.NumberOfItemsThisTurn;
            case EClawMachineStats.HauntedItemsCollectedThisTurn: return Game.Instance.ClawMachine.HauntedItemsCollectedThisTurn;
            case EClawMachineStats.NumberOfIdenticalItemsThisTurn: return Game.Instance.ClawMachine.IdenticalCollectedItemCount;
            // With no box built yet the water level reads as 0 instead of dereferencing null.
            case EClawMachineStats.WaterLevel: return Game.Instance.ClawMachine.ClawMachineBox == null ? 0 : Game.Instance.ClawMachine.ClawMachineBox.WaterLevel.GetWaterLevel();
            default: return 0.0;
        }
    }
}

[System.Serializable]
public class PlayerStat : CalculatedValue
{
    [System.Serializable]
    public enum EPlayerStat
    {
        MaxRetainedBlock,
        MaxRetainedDodge,
        CriticalHitChance,
        CriticalHitDamage,
        PetDamage,
        SpikeDamageIncrease,
    }

    public EPlayerStat Stat;
    
    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // The is test is false for null or non-fighter data, so enemies and missing data get 0;
        // the four game-data stats are global but still need fighter data to be read.
        if (data is Fighters.Data.FighterData fighter)
        {
            switch(Stat)
            {
                case EPlayerStat.MaxRetainedBlock:
                    return fighter.RetainedBlock;
                case EPlayerStat.MaxRetainedDodge:
                    return fighter.RetainedDodge;
                case EPlayerStat.CriticalHitChance:
                    return Game.Instance.Data.CriticalChance;
                case EPlayerStat.CriticalHitDamage:
                    return Game.Instance.Data.CriticalDamageMultiplier;
                case EPlayerStat.PetDamage:
                    return Game.Instance.Data.PetDamageMultiplier;
                case EPlayerStat.SpikeDamageIncrease:
                    return Game.Instance.Data.SpikeDamageIncrease;
            }
        }
        
        return 0;
    }
}

[System.Serializable]
public class PlayerPerkEffectCount : CalculatedValue
{
    public ESpecialPerkEffect PerkEffect;
    
    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        if (data is Fighters.Data.FighterData fighter)
        {
            // Returns the game-wide perk count only when evaluated for fighter data, else 0.
            return Game.GetSpecialPerkCount(PerkEffect);
        }
        return 0;
    }
}

public class StatusEffectCount : CalculatedValue
{
    public Abilities.StatusEffects.StatusEffectSetting StatusEffect;
    public bool DifferentTarget = false;
    public EEvaluationTarget Target;
    
    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // target starts as data, and each case below keeps it when its lookup finds no enemy or
        // target, so a failed lookup falls back to the caller's combatant.
        CombatantData target = data;

        if (DifferentTarget)
        {
            switch(Target)
            {
                case EEvaluationTarget.Player:
                    target = Game.Instance.Dungeon.Fighter.Data;
                    break;
                case EEvaluationTarget.FirstEnemy:
                    Enemies.Enemy lastEnemy = Game.Instance.Dungeon.Enemies.LastOrDefault();
                    if (lastEnemy != null)
                    {
                        target = lastEnemy.Data;
                    }
                    break;
                case EEvaluationTarget.LastEnemy:
                    Enemies.Enemy firstEnemy = Game.Instance.Dungeon.Enemies.FirstOrDefault();
                    if (firstEnemy != null)
                    {
                        target = firstEnemy.Data;
                    }
                    break;
                case EEvaluationTarget.PreviousTarget:
                    Combatant previousTarget = Abilities.Ability.GetPreviousTarget();
                    if (previousTarget != null)
                    {
                        target = previousTarget.Data;
                    }
                    break;
                case EEvaluationTarget.CurrentTarget:
                    Combatant currentTarget = Abilities.Ability.GetCurrentTarget();
                    if (currentTarget != null)
                    {
                        target = currentTarget.Data;
                    }
                    break;
            }
        }

        // A target with no status list, or with none whose setting matches StatusEffect, yields 0;
        // otherwise the first match's Amount is returned.
        if (target.StatusEffects == null)
        {
            return 0;
        }
        
        Abilities.StatusEffects.StatusEffectData status = target.StatusEffects.FirstOrDefault(s => s.Setting == StatusEffect);
        if (status != null)
        {
            return status.Amount;
        }
        return 0;
    }
}

public class EnemyCount : CalculatedValue
{
    public bool OnlyCountEnemiesWithEffect = false;
    public Abilities.StatusEffects.StatusEffectSetting StatusEffect;
    
    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // A missing dungeon, a missing enemy list and an empty list all give 0 before any
        // counting.
        if (Game.Instance.Dungeon == null || Game.Instance.Dungeon.Enemies == null || Game.Instance.Dungeon.Enemies.Count <= 0)
        {
            return 0.0;
        }
        
        if (OnlyCountEnemiesWithEffect)
        {
            // An enemy counts once however many of its statuses match the setting.
            return Game.Instance.Dungeon.Enemies.Count(e=>e.EnemyData.StatusEffects.Any(s=>s.Setting == StatusEffect));
        }
        
        return Game.Instance.Dungeon.Enemies.Count;
    }
}

public class CurrencyAmount : CalculatedValue
{
    public Currencies.CurrencySetting Currency = null;
    
    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        return Game.Instance.GetCurrency(Currency);
    }
}

public class LastIncomingAbilityStats : CalculatedValue
{
    [System.Serializable]
    public enum EIncomingAbilityStat
    {
        TotalIncomingDamage,
        HealthDamage,
        BlockedDamage,
        IncomingHeal,
        BlockIncrease,
        StrengthIncrease,
        CriticalHealthDamage,
        TotalOutgoingDamage,
        OutgoingCriticalHealthDamage,
        OutgoingHealthDamage,
        OutgoingHeal,
        TotalDodgedDamage,
        CoinsAdded,
        CoinsRemoved,
        CoinsCollected,
        EnemyKilled,
    }

    public EIncomingAbilityStat Stat;

    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // Most cases read data.LastAttack, so data must be non-null for them; the coin cases read
        // game-wide totals instead.
        switch(Stat)
        {
            case EIncomingAbilityStat.TotalIncomingDamage:
                return data.LastAttack.TotalIncomingDamage;
            case EIncomingAbilityStat.HealthDamage:
                return data.LastAttack.IncomingHealthDamage;
            case EIncomingAbilityStat.CriticalHealthDamage:
                return data.LastAttack.IncomingCriticalHealthDamage;
            case EIncomingAbilityStat.BlockedDamage:
                return data.LastAttack.BlockedDamage;
            case EIncomingAbilityStat.IncomingHeal:
                return data.LastAttack.IncomingHeal;
            case EIncomingAbilityStat.BlockIncrease:
                return data.LastAttack.BlockIncrease;
            case EIncomingAbilityStat.StrengthIncrease:
                return data.LastAttack.StrengthIncrease;
            case EIncomingAbilityStat.TotalOutgoingDamage:
                return data.LastAttack.TotalOutgoingDamage;
            case EIncomingAbilityStat.EnemyKilled:
                return data.LastAttack.HasKilledEnemy ? 1 : 0;
            case EIncomingAbilityStat.OutgoingCriticalHealthDamage:
                return data.LastAttack.OutgoingCriticalHealthDamage;
            case EIncomingAbilityStat.OutgoingHealthDamage:
                return data.LastAttack.OutgoingHealthDamage;
            case EIncomingAbilityStat.OutgoingHeal:
                return data.LastAttack.OutgoingHeal;
            case EIncomingAbilityStat.TotalDodgedDamage:
                return data.LastAttack.TotalDodgedDamage;
            case EIncomingAbilityStat.CoinsAdded:
                return Game.Instance.Data.CoinsAdded;
            case EIncomingAbilityStat.CoinsRemoved:
                return Game.Instance.Data.CoinsRemoved;
            default:
                return 0.0;
        }
    }
}

public class RandomNumber : CalculatedValue
{
    public CalculatedValue Min;
    public CalculatedValue Max;

    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // Min is evaluated before Max, both with the same inputs, and the pair is handed to the
        // GetRandomNumber extension with Min as the receiver.
        return Min.GetValue(data, baseValues).GetRandomNumber(Max.GetValue(data, baseValues));
    }
}

public class Add : CalculatedValue
{
    public CalculatedValue Value1;
    public CalculatedValue Value2;

    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // Both children are evaluated on every call, Value1 first; Subtract, Multiply and Divide
        // follow the same order.
        return Value1.GetValue(data, baseValues) + Value2.GetValue(data, baseValues);
    }
}

public class Subtract : CalculatedValue
{
    public CalculatedValue Value1;
    public CalculatedValue Value2;

    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        return Value1.GetValue(data, baseValues) - Value2.GetValue(data, baseValues);
    }
}

public class Multiply : CalculatedValue
{
    public CalculatedValue Value1;
    public CalculatedValue Value2;

    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        return Value1.GetValue(data, baseValues) * Value2.GetValue(data, baseValues);
    }
}

public class Floor : CalculatedValue
{
    public CalculatedValue Value;

    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // Floor rounds toward negative infinity: 2.7 gives 2 and -2.5 gives -3.
        return System.Math.Floor(Value.GetValue(data, baseValues));
    }
}

public class Divide : CalculatedValue
{
    public CalculatedValue Value1;
    public CalculatedValue Value2;

    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // This is double division, so a zero divisor gives infinity or NaN instead of throwing;
        // for example 5 / 0 is positive infinity and 0 / 0 is NaN.
        return Value1.GetValue(data, baseValues) / Value2.GetValue(data, baseValues);
    }
}

public class Clamp : CalculatedValue
{
    public CalculatedValue Value;
    public bool HasMaximum;
    public CalculatedValue Max;
    public bool HasMinimum;
    public CalculatedValue Min;

    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // Each bound's child is evaluated only if its flag is set. The maximum is applied before
        // the minimum, so when Min exceeds Max the minimum wins: Value 10, Max 5, Min 8 gives 5,
        // then 8.
        double n = Value.GetValue(data, baseValues);
        if (HasMaximum)
        {
            n = System.Math.Min(n, Max.GetValue(data, baseValues));
        }
        if (HasMinimum)
        {
            n = System.Math.Max(n, Min.GetValue(data, baseValues));
        }
        return n;
    }
}

public class IfElse : CalculatedValue
{
    public CalculatedValue Value;
    public Utils.EComparisonType ComparisonType;
    public CalculatedValue CompareValue;
    public CalculatedValue TrueValue;
    public CalculatedValue FalseValue;

    public override double GetValue(CombatantData data, List<BaseValue> baseValues)
    {
        // Value and CompareValue are evaluated first, then only the chosen branch, so the other
        // branch's child nodes are never evaluated on that call.
        return Utils.ExtensionMethods.Compare(Value.GetValue(data, baseValues), CompareValue.GetValue(data, baseValues), ComparisonType) ? TrueValue.GetValue(data, baseValues) : FalseValue.GetValue(data, baseValues);
    }
}
