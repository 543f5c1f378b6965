using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Platforms.Audio;
using static Platforms.Runtime;

namespace UI
{
    /// <summary>
    /// Shredder screen: the player removes items from the deck for a price. Each shredder coupon
    /// perk makes one removal of the visit free.
    /// </summary>
    public class RecycleUI : DeckShopUI
    {
        public BigItemDisplay SelectedItemDisplay;

        protected override ESpecialPerkEffect CouponPerk => ESpecialPerkEffect.ShredderCoupon;
        protected override SoundEffectSetting Sound => Configuration.AudioSettings.ShredderSound;

        protected override double CalculateCost() => Gameplay.Game.Instance.CalculateRecycleCost();

        protected override void ShowSelected(PickupItemData item)
        {
            SelectedItemDisplay.Init(item, false, false, false);
        }

        protected override void Apply(PickupItemData item)
        {
            Inventory.RemoveItem(item);
        }
    }
}
