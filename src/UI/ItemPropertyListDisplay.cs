/*
 * Builds a vertical list of icon rows that explain an item's traits, or the items, status effects
 * and effects an enemy can apply. Each public Init clears ItemListParent and then creates one
 * ItemPrefab copy per shown trait, so the rows always match the last call. The two item overloads
 * share their work: the single-argument form runs the flag-based form without the upgrade row,
 * then updates the material row and appends the upgrade and active-effect rows. The enemy form
 * removes repeats by icon sprite and reports how many rows it made.
 */
using Platforms;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using static Platforms.Runtime;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Abilities.ItemEffects;
using Gameplay;
using Gameplay.Enemies.Settings;
using Gameplay.Abilities.StatusEffects;

namespace UI
{
    /// <summary>
    /// Fills ItemListParent with ItemPrefab rows; ItemListParent should hold nothing but these
    /// rows, since every Init destroys all of its children.
    /// </summary>
    public class ItemPropertyListDisplay : MonoBehaviour
    {
        public Transform ItemListParent;
        public ItemPropertyDisplay ItemPrefab;

        /// <summary>
        /// Row made for the item's material by the flag-based Init, kept so the single-argument
        /// Init can update it later.
        /// </summary>
        private ItemPropertyDisplay _materialIcon;

        /// <summary>
        /// A call with only the item comes here, because C# prefers the overload that needs no
        /// omitted optional parameter; the call on the next line passes false so the upgrade row is
        /// not added twice.
        /// </summary>
        public void Init(PickupItemData item)
        {
            Init(item, false);

            // Updates the material row made by the overload, except for daily-challenge perks.
            if (item.Material != null && _materialIcon != null && item.Setting.Type != EPickupItemType.DailyChallengePerk)
            {
                _materialIcon.Init(
                    item.Material.Image, item.Material.Name.ToString(), item.Material.Description.ToString(),
                    false, "");
            }

            // Added after the flag-based rows, so the upgrade row comes after the cooldown row
            // here.
            if (item.Setting.Type == EPickupItemType.Item && item.CanBeUpgradedOrCrafted())
            {
                var itemDisplay = Instantiate(ItemPrefab, ItemListParent);
                itemDisplay.Init(Configuration.UpgradeableSprite,
                    LocaHelper.GetTranslation("Game/ItemProperties/Upgradeable/Name"),
                    LocaHelper.GetTranslation("Game/ItemProperties/Upgradeable/Description"),
                    false,
                    "");
            }

            // One row per active effect, placed last; the counter shows the effect's Count with no
            // decimals, so 3 shows as "3".
            if (item.ActiveEffects != null && item.ActiveEffects.Count > 0)
            {
                foreach (ItemEffectData effect in item.ActiveEffects)
                {
                    var effectDisplay = Instantiate(ItemPrefab, ItemListParent);
                    effectDisplay.Init(effect.Setting.Icon, effect.Setting.Name.ToString(), effect.Setting.Description.ToString(), true, effect.Count.ToString("F0"));
                }
            }
        }
        /// <summary>
        /// Rows are added in a fixed order: material, ethereal, lucky, stackable, upgradeable,
        /// transmuted, cooldown. A row appears only when its condition holds.
        /// </summary>
        public void Init(PickupItemData item, bool showUpgrade = true)
        {
            // Clears the rows left by the previous call, so calling Init again replaces the list
            // instead of adding to it.
            ItemListParent.DestroyAllChildren();
            // The material row only appears for collectable items that have a material; otherwise
            // _materialIcon keeps whatever it held before.
            if (item.Material != null && item.Setting.IsCollectableItem)
            {
                _materialIcon = Instantiate(ItemPrefab, ItemListParent);
                _materialIcon.Init(
                    item.Material.Image, item.Material.Name.ToString(), item.Material.Description.ToString(),
                    false, "");
            }

            if (item.Setting.Properties.HasFlag(EItemProperty.Ethereal))
            {
                var itemDisplay = Instantiate(ItemPrefab, ItemListParent);
                itemDisplay.Init(Configuration.EtherealSprite, LocaHelper.GetTranslation("Game/ItemProperties/Ethereal/Name"),
                    LocaHelper.GetTranslation("Game/ItemProperties/Ethereal/Description"),
                    false,
                    "");
            }

            if (item.Setting.Properties.HasFlag(EItemProperty.Lucky))
            {
                var itemDisplay = Instantiate(ItemPrefab, ItemListParent);
                itemDisplay.Init(Configuration.LuckySprite, LocaHelper.GetTranslation("Game/ItemProperties/Lucky/Name"),
                    LocaHelper.GetTranslation("Game/ItemProperties/Lucky/Description"),
                    false,
                    "");
            }

            // Only stackable perks get this row; its counter is the stack limit with no decimals,
            // or "∞" when the setting has no limit.
            if (item.Setting.Type == EPickupItemType.Perk && item.Setting.IsStackable)
            {
                var itemDisplay = Instantiate(ItemPrefab, ItemListParent);
                itemDisplay.Init(Configuration.StackableSprite, LocaHelper.GetTranslation("Game/ItemProperties/Stackable/Name"),
                    LocaHelper.GetTranslation("Game/ItemProperties/Stackable/Description"),
                    true, item.Setting.HasStackLimit ? item.Setting.StackLimit.ToString("F0") : "∞");
            }

            if (showUpgrade && item.Setting.Type == EPickupItemType.Item && item.CanBeUpgradedOrCrafted())
            {
                var itemDisplay = Instantiate(ItemPrefab, ItemListParent);
                itemDisplay.Init(Configuration.UpgradeableSprite, LocaHelper.GetTranslation("Game/ItemProperties/Upgradeable/Name"),
                    LocaHelper.GetTranslation("Game/ItemProperties/Upgradeable/Description"),
                    false,
                    "");
            }

            if (item.HasBeenTransmuted())
            {
                var itemDisplay = Instantiate(ItemPrefab, ItemListParent);
                itemDisplay.Init(Configuration.TransmutedSprite, LocaHelper.GetTranslation("Game/ItemProperties/Transmuted/Name"),
                    LocaHelper.GetTranslation("Game/ItemProperties/Transmuted/Description"),
                    false,
                    "");
            }

            // Items with a cooldown of zero or less get no row. The same compact number string is
            // filled into the description's "Number" placeholder and shown as the counter.
            int cooldown = item.Setting.GetCooldown();
            if (cooldown > 0)
            {
                var itemDisplay = Instantiate(ItemPrefab, ItemListParent);
                itemDisplay.Init(Configuration.CooldownSprite,
                    LocaHelper.GetTranslation("Game/ItemProperties/Cooldown/Name"),
                    LocaHelper.GetTranslation("Game/ItemProperties/Cooldown/Description", ("Number",
                        cooldown.ToCompactNumberString())),
                    true, cooldown.ToCompactNumberString());
            }
        }

        /// <summary>
        /// Walks every ability of every attack and adds a row for each enabled added item, applied
        /// status effect and applied effect, in that order. Rows are skipped when their part is
        /// null or its sprite has already been used, so two entries that share one icon show only
        /// once. Returns the number of rows made, for example 2 when one attack adds an item and
        /// applies a status effect with different icons.
        /// </summary>
        public int Init(EnemySetting enemy)
        {
            ItemListParent.DestroyAllChildren();

            // Sprites already shown; this list is the deduplication key and also gives the
            // returned count.
            List<Sprite> usedIcon = new List<Sprite>();

            foreach (EnemyAttack attack in enemy.Attacks)
            {
                foreach (EnemyAbility enemyAbility in attack.EnemyAbilities)
                {
                    var ability = enemyAbility.Ability;

                    if (ability.AddItem != null && ability.AddItem.Enabled)
                    {
                        PickupItemSetting item = ability.AddItem.Item;

                        if (item != null && !usedIcon.Contains(item.Image))
                        {
                            var itemDisplay = Instantiate(ItemPrefab, ItemListParent);
                            itemDisplay.Init(item.Image, item.GetName(), item.GetDescription(), false, "");
                            usedIcon.Add(item.Image);
                        }
                    }

                    if (ability.ApplyStatusEffect != null && ability.ApplyStatusEffect.Enabled)
                    {
                        StatusEffectSetting status = ability.ApplyStatusEffect.StatusEffect;

                        if (status != null && !usedIcon.Contains(status.Icon))
                        {
                            var itemDisplay = Instantiate(ItemPrefab, ItemListParent);
                            itemDisplay.Init(status.Icon, status.Name.ToString(), status.GetDescription(), false, "");
                            usedIcon.Add(status.Icon);
                        }
                    }

                    if (ability.ApplyEffect != null && ability.ApplyEffect.Enabled)
                    {
                        ItemEffectSetting effect = ability.ApplyEffect.Effect;

                        if (effect != null && !usedIcon.Contains(effect.Icon))
                        {
                            var itemDisplay = Instantiate(ItemPrefab, ItemListParent);
                            itemDisplay.Init(effect.Icon, effect.Name.ToString(), effect.Description.ToString(), false,
                                "");
                            usedIcon.Add(effect.Icon);
                        }
                    }
                }
            }

            return usedIcon.Count;
        }
    }
}
