/*
 * Per-instance state of a pickup item: its setting, material, seed, upgrade and crafting flags,
 * base values, and the item effects currently applied. It creates scene objects, duplicates, and
 * upgraded, downgraded and crafted variants; CopyBaseValuesFromItem carries persistent values
 * across those variants. It saves and loads itself in a fixed binary field order, and PostLoad
 * rebuilds base values for saves older than GameData.LastVersionWithItemChange. Rarity selects
 * text, bubble and background colors, and the comparison methods judge two items similar by
 * setting, base values, upgrade state, material and, optionally, effects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Gameplay.Abilities;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Items.Settings;
using Gameplay.Values;
using static Platforms.Runtime;
using UI;
using UnityEngine;
using Utils;

namespace Gameplay.Items.Data
{
    public class PickupItemData
    {
        /// <summary>
        /// Effects currently applied, with at most one entry per effect setting (see AddEffect).
        /// Save doesn't write them.
        /// </summary>
        public List<ItemEffectData> ActiveEffects = new List<ItemEffectData>();
        public int PerkCount;
        public string ID;
        /// <summary>
        /// Seeds the generator Fighter.Use draws the item's displayed color and image from.
        /// </summary>
        public int Seed;
        public bool HasBeenUpgraded;
        public bool WasCrafted;
        public bool IsStartingItem;
        public int Cooldown;
        /// <summary>
        /// Extra percentage points added to the global lucky chance when the item is used.
        /// ResetItemEffects zeroes it.
        /// </summary>
        public int AdditionalLuckyChance;
        public PickupItemSetting Setting;
        public ItemMaterialSetting Material;
        public List<BaseValue> BaseValues = new List<BaseValue>();

        public PickupItem CreateItem(ClawMachine machine)
        {
            PickupItem item = new GameObject(Setting.GetName()).AddComponent<PickupItem>();
            item.Init(machine, this);

            return item;
        }

        /// <summary>
        /// Copies setting, perk count, upgrade and crafted flags, material, cooldown, lucky bonus
        /// and base values (as new BaseValue objects). The duplicate gets a random seed, is never a
        /// starting item, and starts with no active effects.
        /// </summary>
        public PickupItemData CreateDuplicate()
        {
            // Guid.NewGuid() gives every duplicate a fresh ID string.
            PickupItemData duplicate = new PickupItemData
            {
                PerkCount = PerkCount,
                ID = Guid.NewGuid().ToString(),
                Seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue),
                HasBeenUpgraded = HasBeenUpgraded,
                Setting = Setting,
                IsStartingItem = false
            };

            duplicate.InitBaseValues(BaseValues);
            duplicate.Material = Material;
            duplicate.Cooldown = Cooldown;
            duplicate.AdditionalLuckyChance = AdditionalLuckyChance;
            duplicate.WasCrafted = WasCrafted;

            return duplicate;
        }

        /// <summary>
        /// Enemies get the alternative list only when the setting has one; otherwise both sides
        /// share Setting.Abilities. The setting's own list is returned, not a copy.
        /// </summary>
        public List<Ability> GetAbilities(bool isEnemy)
        {
            if (isEnemy && Setting.HasAlternativeEnemyAbilities)
            {
                return Setting.EnemyAbilities;
            }

            return Setting.Abilities;
        }

        /// <summary>
        /// Returns a new empty list when the setting has no lucky abilities.
        /// </summary>
        public List<Ability> GetLuckyAbilities()
        {
            if (Setting.HasLuckyAbilities)
            {
                return Setting.LuckyAbilities;
            }

            return new List<Ability>();
        }

        public bool CanBeUpgraded()
        {
            // An item can be upgraded only once: the setting must allow it and the item must not
            // already be upgraded.
            return Setting.CanBeUpgraded && !HasBeenUpgraded;
        }

        public bool CanBeUpgradedOrCrafted()
        {
            return CanBeUpgraded() || Setting.CanBeCraftedIntoAnotherItem;
        }

        public bool HasBeenTransmuted()
        {
            // An item counts as transmuted when its material differs from the setting's default
            // material.
            return Material != Setting.Material;
        }

        public bool HasEffect(ItemEffectSetting effect)
        {
            return ActiveEffects.Any(e => e.Setting == effect);
        }

        public void ResetItemEffects()
        {
            ActiveEffects.Clear();
            Cooldown = 0;
            AdditionalLuckyChance = 0;
        }

        /// <summary>
        /// Keeps one entry per setting. If the setting is already stored, the source is recorded
        /// and Count rises only if the effect is stackable; the passed object is then discarded.
        /// Otherwise the passed object itself is stored with Count 1 and its source. For example, a
        /// stackable effect added from three sources ends as one entry with Count 3; a
        /// non-stackable one stays at Count 1 with three sources.
        /// </summary>
        public void AddEffect(object source, ItemEffectData effect)
        {
            ItemEffectData storedEffect = ActiveEffects.FirstOrDefault(e => e.Setting == effect.Setting);
            if (storedEffect != null)
            {
                if (storedEffect.Setting.Stackable)
                {
                    storedEffect.Count++;
                }

                storedEffect.Sources.Add(source);

                return;
            }

            effect.Count = 1;
            effect.Sources = new List<object> { source };
            ActiveEffects.Add(effect);
        }

        /// <summary>
        /// The field order here must match LoadInternal exactly. Active effects, cooldown and lucky
        /// bonus are not saved.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(ID);
            writer.Write(PerkCount);
            writer.WriteSetting(Setting);
            writer.Write(Seed);
            writer.Write(HasBeenUpgraded);
            writer.Write(IsStartingItem);
            writer.Write(BaseValues.Count);
            foreach (BaseValue baseValue in BaseValues)
            {
                baseValue.Save(writer);
            }

            writer.WriteSetting(Material);
            writer.Write(WasCrafted);
        }

        public void LoadInternal(BinaryReader reader, uint version)
        {
            ID = reader.ReadString();
            PerkCount = reader.ReadInt32();
            // Settings are resolved against the configured item and material collections.
            Setting = reader.ReadSetting<PickupItemSetting>(Configuration.Items);
            Seed = reader.ReadInt32();
            HasBeenUpgraded = reader.ReadBoolean();
            IsStartingItem = reader.ReadBoolean();
            BaseValues = new List<BaseValue>();
            int valueCount = reader.ReadInt32();
            for (int i = 0; i < valueCount; i++)
            {
                BaseValue newBaseValue = new BaseValue();
                newBaseValue.Load(reader, version);
                BaseValues.Add(newBaseValue);
            }

            Material = reader.ReadSetting<ItemMaterialSetting>(Configuration.ItemMaterials);
            // Saves from version 43 onward carry WasCrafted; older ones load it as false.
            if (version >= 43)
            {
                WasCrafted = reader.ReadBoolean();
            }
            else
            {
                WasCrafted = false;
            }
        }

        /// <summary>
        /// PostLoad runs straight after reading, so older saves are migrated before the item is
        /// returned.
        /// </summary>
        public static PickupItemData Load(BinaryReader reader, uint version)
        {
            PickupItemData data = new PickupItemData();
            data.LoadInternal(reader, version);
            data.PostLoad(version);

            return data;
        }

        /// <summary>
        /// For saves older than LastVersionWithItemChange, base values are rebuilt from the
        /// setting. Stored values marked persistent then overwrite fresh ones with the same name,
        /// and other stored values are dropped. For example, a stored persistent Charges=5 replaces
        /// a fresh Charges=2, while a non-persistent stored value reverts to the setting's value.
        /// </summary>
        private void PostLoad(uint version)
        {
            if (version >= GameData.LastVersionWithItemChange)
            {
                return;
            }

            List<BaseValue> storedValues = BaseValues.ToList();
            BaseValues.Clear();
            // Upgrade values are used only if the setting still allows upgrades and the item was
            // upgraded.
            if (Setting.CanBeUpgraded && HasBeenUpgraded)
            {
                InitBaseValues(Setting.UpgradeValues);
            }
            else
            {
                InitBaseValues(Setting.StartValues);
            }

            foreach (BaseValue storedBaseValue in storedValues)
            {
                if (!storedBaseValue.Persistent)
                {
                    continue;
                }

                BaseValue newBaseValue = BaseValues.FirstOrDefault(b => b.Name == storedBaseValue.Name);
                if (newBaseValue == null)
                {
                    continue;
                }

                newBaseValue.Value = storedBaseValue.Value;
            }
        }

        public string GetName()
        {
            return Setting.GetName(this);
        }

        public Color GetTextColor()
        {
            // Rare and Epic rarities have their own colors; every other rarity uses the normal
            // one. The bubble and background methods below follow the same mapping.
            switch (Setting.Rarity)
            {
                case EItemRarity.Rare:
                    {
                        return Configuration.RareTextColor;
                    }
                case EItemRarity.Epic:
                    {
                        return Configuration.EpicTextColor;
                    }
                default:
                    {
                        return Configuration.NormalTextColor;
                    }
            }
        }

        public Color GetBubbleColor()
        {
            switch (Setting.Rarity)
            {
                case EItemRarity.Rare:
                    {
                        return Configuration.RareBubbleColor;
                    }
                case EItemRarity.Epic:
                    {
                        return Configuration.EpicBubbleColor;
                    }
                default:
                    {
                        return Configuration.NormalBubbleColor;
                    }
            }
        }

        public Color GetBackgroundColor()
        {
            switch (Setting.Rarity)
            {
                case EItemRarity.Rare:
                    {
                        return Configuration.RareBackgroundColor;
                    }
                case EItemRarity.Epic:
                    {
                        return Configuration.EpicBackgroundColor;
                    }
                default:
                    {
                        return Configuration.NormalBackgroundColor;
                    }
            }
        }

        public string GetDescription()
        {
            return Setting.GetDescription(this);
        }

        public bool GetBaseValue(string valueName, [ MaybeNullWhen( false ) ] out BaseValue value)
        {
            // Returns the first value with exactly this name. The out value is null when the
            // method returns false.
            value = BaseValues.FirstOrDefault(b => b.Name == valueName);
            return value != null;
        }

        /// <summary>
        /// Restores non-persistent base values to the setting's start values, or to the same-named
        /// upgrade value if the item is upgraded. Persistent values, and names the item lacks, are
        /// left unchanged. For example, an upgraded item with start Damage 3 and upgrade Damage 5
        /// resets to 5.
        /// </summary>
        public void ResetBaseValues()
        {
            List<BaseValue> startValues = new List<BaseValue>();
            foreach (BaseValue value in Setting.StartValues)
            {
                BaseValue startValue = new BaseValue
                {
                    Name = value.Name,
                    Persistent = value.Persistent,
                    Value = value.Value
                };

                if (HasBeenUpgraded)
                {
                    BaseValue upgradeValue = Setting.UpgradeValues.FirstOrDefault(u => u.Name == value.Name);
                    if (upgradeValue != null)
                    {
                        if (!startValue.Persistent)
                        {
                            startValue.Value = upgradeValue.Value;
                        }
                    }
                }

                if (!value.Persistent)
                {
                    startValues.Add(startValue);
                }
            }

            foreach (BaseValue startValue in startValues)
            {
                if (startValue.Persistent)
                {
                    continue;
                }

                BaseValue value = BaseValues.FirstOrDefault(n => n.Name == startValue.Name);
                if (value != null)
                {
                    value.Value = startValue.Value;
                }
            }
        }

        /// <summary>
        /// Builds a fresh upgraded item from the setting and carries over persistent base values
        /// and material. Effects, seed and ID are not copied from this item. Returns null when the
        /// item can't be upgraded.
        /// </summary>
        public PickupItemData GenerateUpdate()
        {
            if (CanBeUpgraded())
            {
                PickupItemData updatedData = Setting.GenerateData(true);
                updatedData.CopyBaseValuesFromItem(this);
                updatedData.Material = Material;

                return updatedData;
            }

            return null;
        }

        /// <summary>
        /// Prefers an upgrade. Otherwise it crafts the setting's UpgradeItem as a new item marked
        /// WasCrafted, sharing no base values or material with this one. Returns null when neither
        /// applies.
        /// </summary>
        public PickupItemData GenerateUpdateOrCraftNextItem()
        {
            if (CanBeUpgraded())
            {
                return GenerateUpdate();
            }

            if (Setting.CanBeCraftedIntoAnotherItem)
            {
                PickupItemData data = Setting.UpgradeItem.GenerateData();
                data.WasCrafted = true;
                return data;
            }

            return null;
        }

        /// <summary>
        /// Only persistent values on this item are overwritten, each by the same-named value of
        /// original. Names missing from original, and all non-persistent values, keep what this
        /// item already has.
        /// </summary>
        public void CopyBaseValuesFromItem(PickupItemData original)
        {
            foreach (BaseValue baseValue in BaseValues)
            {
                if (!baseValue.Persistent)
                {
                    continue;
                }

                BaseValue originalValue = original.BaseValues.FirstOrDefault(b => b.Name == baseValue.Name);
                if (originalValue != null)
                {
                    baseValue.Value = originalValue.Value;
                }
            }
        }

        /// <summary>
        /// Returns a non-upgraded copy that keeps persistent values and material, or this same
        /// instance when the item isn't upgraded.
        /// </summary>
        public PickupItemData RemoveUpgrade()
        {
            if (HasBeenUpgraded)
            {
                PickupItemData updatedData = Setting.GenerateData(false);
                updatedData.CopyBaseValuesFromItem(this);
                updatedData.Material = Material;

                return updatedData;
            }

            return this;
        }

        /// <summary>
        /// Appends new BaseValue objects copied from startValues, so later edits don't reach the
        /// source list's objects. Existing entries are kept, which is why PostLoad clears
        /// BaseValues before calling this.
        /// </summary>
        public void InitBaseValues(List<BaseValue> startValues)
        {
            foreach (BaseValue value in startValues)
            {
                BaseValue baseValue = new BaseValue
                {
                    Name = value.Name,
                    Value = value.Value,
                    Persistent = value.Persistent
                };

                BaseValues.Add(baseValue);
            }
        }

        /// <summary>
        /// Compares values pairwise by position, over this item's count. Positions beyond the other
        /// item's count, and pairs whose names differ, are skipped. Values within 0.1 count as
        /// equal: 2.05 and 2.1 match, while 2.0 and 2.2 don't.
        /// </summary>
        public bool CompareBaseValues(PickupItemData other)
        {
            for (int i = 0; i < BaseValues.Count; i++)
            {
                if (BaseValues.Count <= i || other.BaseValues.Count <= i)
                {
                    continue;
                }

                BaseValue thisValue = BaseValues[i];
                BaseValue otherValue = other.BaseValues[i];
                if (thisValue.Name == otherValue.Name)
                {
                    if (Math.Abs(thisValue.Value - otherValue.Value) > 0.1f)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks that every effect on this item has an entry on other with the same setting and
        /// Count. Extra effects on other are not examined here. If this list is null, the result is
        /// whether other's list is null too.
        /// </summary>
        public bool CompareEffects(PickupItemData other)
        {
            if( ActiveEffects == null)
            {
                return other.ActiveEffects == null;
            }

            for (int i = 0; i < ActiveEffects.Count; i++)
            {
                ItemEffectData effect = ActiveEffects[i];
                ItemEffectData otherEffect = other.ActiveEffects.FirstOrDefault(e => e.Setting == effect.Setting);

                if (otherEffect == null)
                {
                    return false;
                }

                if (otherEffect.Count != effect.Count)
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsSimilarTo(PickupItemData item)
        {
            // The base value and effect comparisons are called on the argument, with this item
            // passed as other.
            return Setting == item.Setting
                && item.CompareBaseValues(this)
                && item.HasBeenUpgraded == HasBeenUpgraded
                && item.Material == Material
                && item.CompareEffects(this);
        }

        /// <summary>
        /// Same checks as the overload above, except the effect comparison is skipped when
        /// compareEffects is false.
        /// </summary>
        public bool IsSimilarTo(PickupItemData item, bool compareEffects)
        {
            return Setting == item.Setting
                && item.CompareBaseValues(this)
                && item.HasBeenUpgraded == HasBeenUpgraded
                && item.Material == Material
                && (!compareEffects || item.CompareEffects(this));
        }
    }

}
