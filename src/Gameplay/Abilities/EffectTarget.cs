/*
 * Tests whether an item matches a filter chosen by TargetType: listed materials, listed item
 * settings, a group, an item type, every item, a physics layer mask, or carrying a given item
 * effect. The three IsTarget overloads work at three levels: a live PickupItem, its runtime
 * PickupItemData and the static PickupItemSetting. Each level can answer fewer cases, so Layer can
 * match only for a live item, and ItemEffect only for a live item or its data.
 */
using System;
using System.Collections.Generic;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using UnityEngine;
using Utils;

namespace Gameplay.Abilities
{
    [Serializable]
    public class EffectTarget
    {
        public EEffectTargetType TargetType;
        public LayerMask Layer;
        public EItemGroup Group;
        public EPickupItemType ItemType;
        public ItemEffectSetting Effect;
        public List<ItemMaterialSetting> Materials = new List<ItemMaterialSetting>();
        public List<PickupItemSetting> Items = new List<PickupItemSetting>();

        /// <summary>
        /// A match from the data overload returns at once. Otherwise the switch repeats those
        /// checks through item.Data and adds the Layer test, which needs the item's GameObject.
        /// </summary>
        public bool IsTarget(PickupItem item)
        {
            // A null item or a null GameObject means no match, so nothing below has to handle
            // them.
            if (item == null || item.gameObject == null)
                return false;
            
            if (IsTarget(item.Data))
                return true;
            
            switch (TargetType)
            {
                case EEffectTargetType.Materials:
                    return Materials.Contains(item.Data.Material);

                case EEffectTargetType.Items:
                    return Items.Contains(item.Data.Setting);

                case EEffectTargetType.ItemGroup:
                    return Group == item.Data.Setting.Group;

                case EEffectTargetType.ItemType:
                    return item.Data.Setting.Type == ItemType;

                case EEffectTargetType.AllItems:
                    return true;

                case EEffectTargetType.Layer:
                    return Layer.Contains(item.gameObject.layer);
                
                case EEffectTargetType.ItemEffect:
                    return item.Data.HasEffect(Effect);
                
            }

            return false;
        }

        /// <summary>
        /// The live-item overload also calls this first, so any case that returns true here is a
        /// match for the live item too.
        /// </summary>
        public bool IsTarget(PickupItemData item)
        {
            if (item == null)
                return false;
            
            switch (TargetType)
            {
                case EEffectTargetType.Materials:
                    return Materials.Contains(item.Material);

                case EEffectTargetType.Items:
                    return Items.Contains(item.Setting);

                case EEffectTargetType.ItemGroup:
                    return Group == item.Setting.Group;

                case EEffectTargetType.ItemType:
                    return item.Setting.Type == ItemType;

                case EEffectTargetType.AllItems:
                    return true;

                // Runtime data has no GameObject, so a Layer filter never matches at this level.
                case EEffectTargetType.Layer:
                    return false;
                
                case EEffectTargetType.ItemEffect:
                    return item.HasEffect(Effect);
            }

            // Reached for any TargetType value not handled above.
            return false;
        }
        
        public bool IsTarget(PickupItemSetting item)
        {
            if (item == null)
                return false;
            
            switch (TargetType)
            {
                case EEffectTargetType.Materials:
                    return Materials.Contains(item.Material);

                case EEffectTargetType.Items:
                    return Items.Contains(item);

                case EEffectTargetType.ItemGroup:
                    return Group == item.Group;

                case EEffectTargetType.ItemType:
                    return item.Type == ItemType;

                case EEffectTargetType.AllItems:
                    return true;

                // A bare setting is checked against neither a layer nor an effect list, so these
                // two filters never match here.
                case EEffectTargetType.Layer:
                    return false;
                
                case EEffectTargetType.ItemEffect:
                    return false;
            }

            return false;
        }
    }
}
