/*
 * Defines the configurable pieces of item reactions: conditions checked against a live item,
 * machine effects that run a fixed chain of actions, and proximity effects that only hold
 * settings. A MachineEffect first requires every ItemCondition to pass. It then spawns particles
 * if a prefab is set and yields, in order, to its enabled ExecuteAbility, ExplodeEffect,
 * ReplaceEffect and SpawnItemEffect actions. Those actions read calculated values from the
 * combatant's data and the item's base values. The proximity classes share Enabled and Radius
 * through ProximityAction and carry only data and Odin inspector layout here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Combatants;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Values;
using Platforms.Audio;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using Utils;
using Random = System.Random;

namespace Gameplay.Abilities
{
        /// <summary>
        /// Bundle of optional item checks, of which only IsSubmerged exists; a disabled check is
        /// skipped.
        /// </summary>
        [Serializable]
        public class ItemCondition
        {
            public Submerged IsSubmerged = new Submerged();
            
            public bool Check(PickupItem item)
            {
                // Starts at true, so a condition with nothing enabled always passes; each enabled
                // check can only turn it false.
                bool pass = true;
                
                if(IsSubmerged.Enabled)
                    pass &= IsSubmerged.Check(item);

                return pass;
            }
        }
        
        /// <summary>
        /// Base for single checks; Enabled decides whether ItemCondition consults the check at all.
        /// </summary>
        [Serializable]
        public abstract class ItemConditionProperty
        {
            public bool Enabled;
            
            public abstract bool Check(PickupItem item);
        }
        
        /// <summary>
        /// Passes when the item is in a liquid, either any liquid or one from Liquids;
        /// TriggerIfNotSubmerged flips the outcome.
        /// </summary>
        [Serializable]
        public class Submerged : ItemConditionProperty
        {
            public bool TriggerIfNotSubmerged;
            public bool AnyLiquid;
            public List<Gameplay.Liquid.Settings.LiquidSetting> Liquids;
            
            public override bool Check(PickupItem item)
            {
                bool pass = false;

                // IsSubmerged reports the liquid it found, which is compared with the Liquids list
                // unless AnyLiquid is set.
                if (item.IsSubmerged(out var liquid))
                {
                    if (AnyLiquid)
                        pass = true;
                    
                    else
                        pass = Liquids.Contains(liquid);
                }

                // Inverts the result, so with this flag an item out of liquid, or in an unlisted
                // liquid, passes.
                if(TriggerIfNotSubmerged)
                    return !pass;
                
                return pass;
            }
        }
        
        /// <summary>
        /// One triggered item reaction: when it fires, what it targets, its conditions, optional
        /// particles and four action slots that Execute runs.
        /// </summary>
        [Serializable]
        public class MachineEffect
        {
            public AbilityTriggerType EffectTrigger;
            public Gameplay.Items.Settings.EPerkAbilityTarget EffectTarget;
           public ItemCondition[] Conditions;
           public bool ShowParticleEffect;
           public ParticleSystem Particles;
           public ExplodeEffect Explode = new ExplodeEffect();
           public ExecuteAbility Ability = new ExecuteAbility();
           public ReplaceEffect Replace = new ReplaceEffect();
           public SpawnItemEffect SpawnItems = new SpawnItemEffect();

           /// <summary>
           /// ANDs every condition. All of them are evaluated with no early exit, and a null or
           /// empty array means no restriction.
           /// </summary>
           public bool CheckConditions(PickupItem pickupItem)
            {
                if (Conditions == null || Conditions.Length == 0)
                    return true;
                
                bool condition = true;
                foreach (var t in Conditions)
                {
                    condition &= t.Check(pickupItem);
                }

                return condition;
            }
            
            /// <summary>
            /// Does nothing unless the conditions pass. Actions run in a fixed order (ability,
            /// explosion, replacement, spawning), each yielded before the next. Replacement
            /// therefore sees the item after the ability and the explosion, and a SpawnItems
            /// DestroyItem removes it only after all the others.
            /// </summary>
            public IEnumerator Execute(Combatant combatant, PickupItem item, List<Combatant> enemies, List<Combatant> friends, Random rnd)
            {
                if (CheckConditions(item))
                {
                    // Particles spawn whenever a prefab is set, at the item's position and on the
                    // layer one above the item's.
                    if (Particles != null)
                    {
                        var particle = UnityEngine.Object.Instantiate(Particles, item.transform.position, Quaternion.identity);
                        particle.gameObject.layer = item.gameObject.layer + 1;
                        particle.Play();
                    }
                    
                    // Each slot is skipped when null or disabled.
                    if(Ability != null && Ability.Enabled)
                        yield return Ability.Execute(combatant, item, enemies, friends, rnd);

                    if (Explode != null && Explode.Enabled)
                        yield return Explode.Execute(combatant, item, enemies, friends, rnd);
                    
                    if(Replace != null && Replace.Enabled)
                        yield return Replace.Execute(combatant, item, enemies, friends, rnd);
                    
                    if(SpawnItems != null && SpawnItems.Enabled)
                        yield return SpawnItems.Execute(combatant, item, enemies, friends, rnd);
                }
                    
            }
        }
        
        /// <summary>
        /// Base for machine actions; each yields a coroutine that gets the acting combatant, the
        /// item, both combatant lists and the shared random generator.
        /// </summary>
        [Serializable]
        public abstract class MachineAction
        {
            public bool Enabled;
            public abstract IEnumerator Execute(Combatant combatant, PickupItem item, List<Combatant> enemies, List<Combatant> friends, Random rnd);
        }
        
        /// <summary>
        /// Runs each listed ability in list order on behalf of the item.
        /// </summary>
        [Serializable]
        public class ExecuteAbility : MachineAction
        {
            [OdinSerialize] [NonSerialized] public List<Gameplay.Abilities.Ability> Ability = new List<Gameplay.Abilities.Ability>();
            
            public override IEnumerator Execute(Combatant combatant, PickupItem item, List<Combatant> enemies, List<Combatant> friends, Random rnd)
            {
                
                foreach (var ability in Ability)
                {
                    // Passes the item's base values and active effects, null in the attacker
                    // position, and a fixed 1 where StatusEffectData.Tick passes its stack amount.
                    yield return ability.Use(combatant, item.Data.BaseValues, enemies, friends, item.Data.ActiveEffects,
                        null, rnd, 1, null, null, null);
                }
            }
        }

        /// <summary>
        /// Blows up the item with a radius and strength evaluated from the combatant and the item's
        /// base values.
        /// </summary>
        [Serializable]
        public class ExplodeEffect : MachineAction
        {
            public CalculatedValue Radius = new ItemBaseValue();
            public CalculatedValue Strength = new ItemBaseValue();
        
            public override IEnumerator Execute(Combatant combatant, PickupItem item, List<Combatant> enemies, List<Combatant> friends, Random rnd)
            {
                // Both values are computed as doubles and narrowed to float for the item's Explode
                // call.
                float radius = (float)Radius.GetValue(combatant.Data, item.Data.BaseValues);
                float strength = (float)Strength.GetValue(combatant.Data, item.Data.BaseValues);
            
                yield return item.Explode(radius, strength);
            }
        }
        
        /// <summary>
        /// Swaps the item's data for freshly generated data of another item setting, optionally
        /// carrying over upgrade state and material.
        /// </summary>
        [Serializable]
        public class ReplaceEffect : MachineAction
        {
            public Gameplay.Items.Settings.PickupItemSetting ItemReplacement;
            public bool KeepUpgrade;
            public bool KeepMaterial;
            
            public override IEnumerator Execute(Combatant combatant, PickupItem item, List<Combatant> enemies, List<Combatant> friends, Random rnd)
            {
                var newData = ItemReplacement.GenerateData(false);
                // The upgrade carries over only when the old item was upgraded and the new data
                // allows upgrading; GenerateUpdate returns the data to use instead.
                if (KeepUpgrade && newData.CanBeUpgraded() && item.Data.HasBeenUpgraded)
                {
                    newData = newData.GenerateUpdate();
                }

                // Runs after the upgrade step, so the copied material lands on the final data
                // object.
                if (KeepMaterial)
                {
                    newData.Material = item.Data.Material;
                }
                
                item.ChangeData(newData, true, false);
                // Yields WaitForFixedUpdate, so a Unity coroutine running this resumes only after
                // the next physics step that follows the swap.
                yield return new WaitForFixedUpdate();
            }
        }
        
        /// <summary>
        /// Spawns copies of an item setting at the item's position and can then destroy the source
        /// item.
        /// </summary>
        [Serializable]
        public class SpawnItemEffect : MachineAction
        {
            public Gameplay.Items.Settings.PickupItemSetting ItemToSpawn;
            public CalculatedValue SpawnAmount = new ItemBaseValue();
            public bool SpawnUpgraded;
            public bool DestroyItem;
            
            public override IEnumerator Execute(Combatant combatant, PickupItem item, List<Combatant> enemies, List<Combatant> friends, Random rnd)
            {
                // The computed amount is truncated by the int cast, so 2.9 becomes 2.
                var amount = (int)SpawnAmount.GetValue(combatant.Data, item.Data.BaseValues);
                // Spawning finishes before the destroy step, so the source item still exists when
                // its position is read.
                yield return Game.Instance.ClawMachine.AddItemsAtPosition(ItemToSpawn, amount, 0, SpawnUpgraded, item.transform.position);

                if (DestroyItem)
                {
                    yield return Game.Instance.ClawMachine.DestroyItem(item, true);
                }
            }
        }
    
    /// <summary>
    /// Settings for an item's effect on its surroundings: conditions, whether it also applies to
    /// the item itself, and one slot per proximity action.
    /// </summary>
    [Serializable]
    public class ProximityEffect
    {
        public ItemCondition[] Conditions;
        public bool ApplyToSelf;
        public Magnetic Magnetic = new Magnetic();
        public ApplyItemEffect ItemEffect = new ApplyItemEffect();
        public UpgradeItems UpgradeItems = new UpgradeItems();
        public ReplaceItems ItemReplacement = new ReplaceItems();
        public ConsumeItems ConsumeItems = new ConsumeItems();
        public GlueItems GlueItems = new GlueItems();
        public MoveAround MoveAround = new MoveAround();
        public Airstream AirStream = new Airstream();
        public SplitSlingshotBall SplitSlingshotBall = new SplitSlingshotBall();

        /// <summary>
        /// Same rule as MachineEffect.CheckConditions: every condition must pass, all are
        /// evaluated, and none configured means pass.
        /// </summary>
        public bool CheckConditions(PickupItem pickupItem)
        {
            if (Conditions == null || Conditions.Length == 0)
                return true;

            bool condition = true;
            foreach (var t in Conditions)
            {
                condition &= t.Check(pickupItem);
            }

            return condition;
        }
    }

    /// <summary>
    /// Shared base with an Enabled switch and a calculated Radius; subclasses put fields on the
    /// same inspector row by using HorizontalGroup "1".
    /// </summary>
    [Serializable]
    public abstract class ProximityAction
    {
        public bool Enabled;
        [HorizontalGroup("1")]
        public CalculatedValue Radius = new ItemBaseValue();
    }
    
    /// <summary>
    /// Magnet settings: a layer mask, a 2D effector force mode, and a calculated strength and
    /// distance scale.
    /// </summary>
    [Serializable]
    public class Magnetic : ProximityAction
    {
        public LayerMask Layer;
        public EffectorForceMode2D ForceMode;
        [HorizontalGroup("1")]
        public CalculatedValue Strength = new ItemBaseValue();
        [HorizontalGroup("2")]
        public CalculatedValue DistanceScale = new ItemBaseValue();
    }
        
    /// <summary>
    /// Settings for giving matching items within range an item effect, with EffectTarget deciding
    /// which items match.
    /// </summary>
    [Serializable]
    public class ApplyItemEffect : ProximityAction
    {
        public Gameplay.Abilities.ItemEffects.ItemEffectSetting Effect;
        public EffectTarget Target = new EffectTarget();

            
    }
        
    /// <summary>
    /// Adds no settings beyond Enabled and Radius.
    /// </summary>
    [Serializable]
    public class UpgradeItems : ProximityAction //Upgrade Item
    {
        
    }

    
    /// <summary>
    /// Names the replacement item setting and an EffectTarget filter for the items that qualify.
    /// </summary>
    [Serializable]
    public class ReplaceItems : ProximityAction //ReplaceItem
    {
        public Gameplay.Items.Settings.PickupItemSetting ItemReplacement;
        public EffectTarget Target = new EffectTarget();

          
    }
        
    /// <summary>
    /// Glue settings: a RemoveGlue flag and an EffectTarget filter for the affected items.
    /// </summary>
    [Serializable]
    public class GlueItems : ProximityAction
    {
        [HorizontalGroup("1")]
        public bool RemoveGlue;
        public EffectTarget Target = new EffectTarget();
        
    }
    
    /// <summary>
    /// Adds no settings beyond Enabled and Radius.
    /// </summary>
    [Serializable]
    public class SplitSlingshotBall : ProximityAction
    {
        
    }
        
    /// <summary>
    /// Movement settings with a calculated speed and frequency, an inside-water restriction, and an
    /// optional item filter.
    /// </summary>
    [Serializable]
    public class MoveAround : ProximityAction
    {
        
        [HorizontalGroup("2")]
        public bool OnlyMoveInsideWater;
        [HorizontalGroup("2")]
        public bool MoveTowardsItems;
        /// <summary>
        /// Odin shows this filter only while MoveTowardsItems is on.
        /// </summary>
        [ShowIf(nameof(MoveTowardsItems), true)]
        public EffectTarget TargetItems = new EffectTarget();
        [HorizontalGroup("1")]
        public CalculatedValue MoveSpeed = new ItemBaseValue();
        [HorizontalGroup("3")]
        public CalculatedValue MoveFrequency = new ItemBaseValue();
    }
        
    /// <summary>
    /// Air stream area settings: a calculated height, width, offset, angle and strength, an
    /// effector layer mask, and a flag to push all items.
    /// </summary>
    [Serializable]
    public class Airstream : ProximityAction
    {
        [HorizontalGroup("2")]
        public bool PushAllItems;
        public LayerMask EffectorLayer;
        [HorizontalGroup("1")]
        public CalculatedValue Height = new ItemBaseValue();
        [HorizontalGroup("3")]
        public CalculatedValue Width = new ItemBaseValue();
        [HorizontalGroup("4")]
        public CalculatedValue OffsetX = new ItemBaseValue();
        [HorizontalGroup("5")]
        public CalculatedValue OffsetY = new ItemBaseValue();
        [HorizontalGroup("6")]
        public CalculatedValue Angle = new ItemBaseValue();
        [HorizontalGroup("7")]
        public CalculatedValue Strength = new ItemBaseValue();

        
    }
    
     
        
   
        
    /// <summary>
    /// Consume settings with optional particles, an optional sound, an EffectTarget for the items
    /// that qualify, and an optional base value change by ChangeAmount.
    /// </summary>
    [Serializable]
    public class ConsumeItems : ProximityAction //consume item
    {
        [HorizontalGroup("1")]
        public bool ShowParticleEffect;
        [HorizontalGroup("1")]
        public ParticleSystem ParticleSystem;
        [HorizontalGroup("2")]
        public bool PlaySound;
        [HorizontalGroup("2")]
        public SoundEffectSetting Sound;
        [HorizontalGroup("3")]
        public bool ChangeBaseValues;
        /// <summary>
        /// BaseValue and Multiply appear in the inspector only while ChangeBaseValues is on, and
        /// the value is named by a plain string.
        /// </summary>
        [HorizontalGroup("3"), ShowIf(nameof(ChangeBaseValues), true)]
        public string BaseValue;
        [HorizontalGroup("3"), ShowIf(nameof(ChangeBaseValues), true)]
        public bool Multiply;
        public EffectTarget Target = new EffectTarget();
        public CalculatedValue ChangeAmount = new ItemBaseValue();
        
        
    }
}
