using System.Collections;
using System.Linq;
using Gameplay;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Platforms;
using Platforms.Achievements;
using static Platforms.Runtime;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Upgrade smith screen: the player upgrades an item, or crafts it into its next item, for a
    /// price, with a before and after preview. Each upgrade coupon perk makes one upgrade of the
    /// visit free.
    /// </summary>
    public class UpgradeUI : MonoBehaviour
    {
        public ItemDeckDisplay Inventory;
        public Transform UpgradePreviewParent;
        public BigItemDisplay BeforeItem, AfterItem;
        public BuyButton UpgradeButton;
        public ExposedButton FinishButton;

        private bool _finished;
        private bool _justBecameActive;
        private ItemDisplay _selectedItem;
        private int _coupons;
        private double _cost;

        public void OnEnable()
        {
            _justBecameActive = true;
            UpgradeButton.OnBuySuccessful += UpgradeButtonClicked;
        }

        public void OnDisable()
        {
            UpgradeButton.OnBuySuccessful -= UpgradeButtonClicked;
        }

        public void Init()
        {
            _justBecameActive = true;
            gameObject.SetActive(true);
            _finished = false;
            _selectedItem = null;

            Inventory.Init(Game.Instance.Data.Items.ToList(), CanUpgrade);
            _coupons = Game.GetAllSpecialPerks(ESpecialPerkEffect.UpgradeCoupon).Count;
            _cost = Game.Instance.CalculateUpgradeCost();
            UpgradeButton.Init(Configuration.MainCurrency, _coupons > 0 ? 0 : _cost);
        }

        public void OnLayerSelected()
        {
            if (!_justBecameActive)
            {
                Inventory.IsSelected = true;
            }

            _justBecameActive = false;
        }

        public IEnumerator ShowAndWait()
        {
            _finished = false;
            while (!_finished)
            {
                yield return true;
            }
            gameObject.SetActive(false);
        }

        public void Update()
        {
            if (CurrentControlScheme == EControlScheme.Gamepad)
            {
                Inventory.IsSelected = true;
            }

            ItemDisplay selected = Inventory.SelectionGroup.SelectedItem;
            if (selected != null && !CanUpgrade(Inventory.GetFirstItem(selected)))
            {
                selected = null;
            }

            if (selected != _selectedItem)
            {
                _selectedItem = selected;
                if (selected != null)
                {
                    PickupItemData item = Inventory.GetFirstItem(selected);
                    BeforeItem.Init(item, false, false, false);
                    AfterItem.Init(item.GenerateUpdateOrCraftNextItem(), true, false, false);
                }
            }

            if (FinishButton.Clicked(true, true))
            {
                _finished = true;
            }

            UpgradePreviewParent.gameObject.SetActive(_selectedItem != null);
            UpgradeButton.gameObject.SetActive(_selectedItem != null);
        }

        private static bool CanUpgrade(PickupItemData item)
        {
            return item != null && item.CanBeUpgradedOrCrafted();
        }

        private void UpgradeButtonClicked()
        {
            if (_selectedItem == null)
            {
                return;
            }

            PickupItemData upgraded = AfterItem.Item;
            Inventory.RemoveItem(BeforeItem.Item);
            Inventory.AddItem(upgraded);
            Game.Instance.Data.Items = Inventory.GetAllItems();
            Game.Instance.RegisterChosenItem(upgraded.Setting);
            AchievementSystem.OnUpgradeItem(upgraded);
            Inventory.SelectionGroup.SetSelectedItem(null);
            _selectedItem = null;

            _coupons = Mathf.Max(0, _coupons - 1);
            UpgradeButton.UpdateCost(_coupons > 0 ? 0 : _cost);
            AudioSystem.PlaySoundEffect(Configuration.AudioSettings.UpgradeSound, Vector3.zero);
        }
    }
}
