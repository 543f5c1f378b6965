/*
 * Asset defining a status effect: translated texts, type and category flags, visibility, stacking
 * rules, appearance, calculated combat modifiers, starting base values, and the AbilityTrigger
 * list that StatusEffectData.Tick runs. Each AbilityTrigger pairs a trigger type with its
 * abilities and with what happens to the effect afterwards.
 */
using System;
using System.Collections.Generic;
using Gameplay.Combatants;
using Gameplay.Enemies.Settings;
using Gameplay.Values;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using Utils;

namespace Gameplay.Abilities.StatusEffects
{
	public class StatusEffectSetting : ScriptableObjectGUID
    {
        public TranslationTerm Name = new TranslationTerm();
        public TranslationTerm Description = new TranslationTerm();
        public EStatusEffectType Type;
        public bool IsHidden;
        public bool ShowOnEnemy;
        public List<BaseValue> BaseValues = new List<BaseValue>();
        
        /// <summary>
        /// Stored by Odin instead of Unity's serializer.
        /// </summary>
        [NonSerialized, OdinSerialize] public List<AbilityTrigger> Abilities = new List<AbilityTrigger>();
        public bool IsPoison;
        public bool IsFrost;
        public bool IsFire;
        public bool IsSpikes;
        
        public Sprite Icon;
        public Color TextColor;
        public bool HasBackgroundAnimation;
        public CharacterAnimation BackgroundAnimation;
        
        public bool CanBeUsedAsRandomBuff;
        public bool DontTargetAsRandomBuff;

        public bool CanBeStacked;
        public bool CanOnlyBeOneEffect;
        public ESpecialStatusEffect SpecialEffect;

        public CalculatedValue MissChance = new ItemBaseValue();
        public CalculatedValue DamageReductionPercentage = new ItemBaseValue();
        public CalculatedValue DamageTakenIncreasePercentage = new ItemBaseValue();
        public CalculatedValue DamageDealtIncreasePercentage = new ItemBaseValue();
        public CalculatedValue AbsoluteAttackDamageIncrease = new ItemBaseValue();
        public CalculatedValue AbsoluteAttackDamageDecrease = new ItemBaseValue();
        public CalculatedValue CritChanceIncrease = new ItemBaseValue();
        public CalculatedValue LuckyChanceIncrease = new ItemBaseValue();

        /// <summary>
        /// Hidden effects with ShowOnEnemy show only on an EnemyData owner; otherwise an effect is
        /// visible exactly when it is not IsHidden.
        /// </summary>
        public bool ShouldShow(CombatantData owner)
        {
            if (IsHidden && ShowOnEnemy)
                return owner is Enemies.Data.EnemyData;

            return !IsHidden;
        }
        
        /// <summary>
        /// Fills placeholders from this asset's base values, not from an instance's copy;
        /// StatusEffectData then adds Amount.
        /// </summary>
        public string GetDescription()
        {
            var description = Description.ToString();
            LocaHelper.ApplyBaseValueParameters(ref description, BaseValues);

            return description;
        }
    }
    
    [Serializable]
    public class AbilityTrigger
    {
        public bool ReduceAmountOnTrigger;
        /// <summary>
        /// Odin hides ReduceAmount while ReduceAmountOnTrigger is false. It has no default
        /// instance, so it must be set whenever that flag is on, because Tick evaluates it then.
        /// </summary>
        [HideIf(nameof(ReduceAmountOnTrigger), false)]
        public CalculatedValue ReduceAmount;
        /// <summary>
        /// Tick reads this only when ReduceAmountOnTrigger is off.
        /// </summary>
        public bool RemoveOnTrigger;
        public bool RequiresMultipleTriggersToRemove;
        /// <summary>
        /// Number of processed triggers needed before removal; read only when
        /// RequiresMultipleTriggersToRemove is set.
        /// </summary>
        public int TriggerCount;
        public bool DisplayEffectImage;
        public AbilityTriggerType Trigger;
        public List<Gameplay.Abilities.Ability> Abilities = new List<Gameplay.Abilities.Ability>();
    }
}
