using System;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Platforms.Achievements;
using Platforms.Audio;
using static Platforms.Runtime;

namespace UI
{
    /// <summary>
    /// Upgrade smith screen: the player upgrades an item, or crafts it into its next item, for a
    /// price, with a before and after preview. Each upgrade coupon perk makes one upgrade of the
    /// visit free.
    /// </summary>
    public class UpgradeUI : DeckShopUI
    {
        public BigItemDisplay BeforeItem, AfterItem;

        protected override ESpecialPerkEffect CouponPerk => ESpecialPerkEffect.UpgradeCoupon;
        protected override SoundEffectSetting Sound => Configuration.AudioSettings.UpgradeSound;
        protected override Func<PickupItemData, bool> Filter => item => item != null && item.CanBeUpgradedOrCrafted();

        protected override double CalculateCost() => Gameplay.Game.Instance.CalculateUpgradeCost();

        protected override void ShowSelected(PickupItemData item)
        {
            BeforeItem.Init(item, false, false, false);
            AfterItem.Init(item.GenerateUpdateOrCraftNextItem(), true, false, false);
        }

        protected override void Apply(PickupItemData item)
        {
            PickupItemData upgraded = AfterItem.Item;
            Inventory.RemoveItem(item);
            Inventory.AddItem(upgraded);
            Gameplay.Game.Instance.RegisterChosenItem(upgraded.Setting);
            AchievementSystem.OnUpgradeItem(upgraded);
        }
    }
}
