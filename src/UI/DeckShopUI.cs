/*
 * Runs a deck shop visit. Init loads the run's items into the inventory list, counts the coupon
 * perks and prices the action. ShowAndWait then yields every frame until the finish button is
 * clicked. Meanwhile Update tracks the picked item, which drives the preview and the buy button.
 * Each successful buy applies the subclass's action, writes the items back to the game data and
 * uses up one coupon. Subclasses supply the perk kind, sound, optional filter, cost, preview and
 * the action itself.
 */
using System;
using System.Collections;
using System.Linq;
using Gameplay;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Platforms;
using Platforms.Audio;
using static Platforms.Runtime;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Base of the deck shop screens (shredder, upgrade smith): the player picks an item of the deck
    /// and pays for the screen's action on it. Each coupon perk of the screen's kind makes one action
    /// of the visit free.
    /// </summary>
    public abstract class DeckShopUI : MonoBehaviour
    {
        public ItemDeckDisplay Inventory;
        public Transform PreviewParent;
        public BuyButton BuyButton;
        public ExposedButton FinishButton;

        private bool _finished;
        /// <summary>
        /// Set on enable and in Init, so the first OnLayerSelected after the screen shows does not
        /// force the inventory into selection.
        /// </summary>
        private bool _justBecameActive;
        private ItemDisplay _selectedItem;
        /// <summary>
        /// Counted once per Init; each purchase uses one.
        /// </summary>
        private int _coupons;
        /// <summary>
        /// Computed once in Init and reused for every purchase of the visit.
        /// </summary>
        private double _cost;

        protected abstract ESpecialPerkEffect CouponPerk { get; }
        protected abstract SoundEffectSetting Sound { get; }
        /// <summary>
        /// Null means every item is eligible, and Update then skips the check.
        /// </summary>
        protected virtual Func<PickupItemData, bool> Filter => null;
        protected abstract double CalculateCost();
        protected abstract void ShowSelected(PickupItemData item);
        protected abstract void Apply(PickupItemData item);

        public void OnEnable()
        {
            _justBecameActive = true;
            // Subscribing on enable and unsubscribing on disable keeps one handler at a time and
            // stops a hidden screen from reacting to buys.
            BuyButton.OnBuySuccessful += BuyButtonClicked;
        }

        public void OnDisable()
        {
            BuyButton.OnBuySuccessful -= BuyButtonClicked;
        }

        public void Init()
        {
            _justBecameActive = true;
            // Activating an inactive screen runs OnEnable, which subscribes the buy handler before
            // the button is set up below.
            gameObject.SetActive(true);
            _finished = false;
            _selectedItem = null;

            Inventory.Init(Game.Instance.Data.Items.ToList(), Filter);
            _coupons = Game.GetAllSpecialPerks(CouponPerk).Count;
            _cost = CalculateCost();
            // The price is 0 while a coupon is left. For example, with 2 coupons and a cost of 50,
            // the first two actions are free and the third costs 50.
            BuyButton.Init(Configuration.MainCurrency, _coupons > 0 ? 0 : _cost);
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
            // The flag is reset first so a finish left from an earlier visit does not end this one
            // at once. The loop yields one frame at a time until Update sees the finish button.
            while (!_finished)
            {
                yield return true;
            }
            gameObject.SetActive(false);
        }

        public void Update()
        {
            // With a gamepad the inventory is kept selected every frame so navigation stays in the
            // list.
            if (CurrentControlScheme == EControlScheme.Gamepad)
            {
                Inventory.IsSelected = true;
            }

            ItemDisplay selected = Inventory.SelectionGroup.SelectedItem;
            // A picked item that fails the filter counts as no pick, which hides the preview and
            // the buy button.
            if (selected != null && Filter != null && !Filter(Inventory.GetFirstItem(selected)))
            {
                selected = null;
            }

            // ShowSelected runs only when the pick changes, not on every frame.
            if (selected != _selectedItem)
            {
                _selectedItem = selected;
                if (selected != null)
                {
                    ShowSelected(Inventory.GetFirstItem(selected));
                }
            }

            if (FinishButton.Clicked(true, true))
            {
                _finished = true;
            }

            PreviewParent.gameObject.SetActive(_selectedItem != null);
            BuyButton.gameObject.SetActive(_selectedItem != null);
        }

        private void BuyButtonClicked()
        {
            // A buy with nothing picked does nothing and does not use a coupon.
            if (_selectedItem == null)
            {
                return;
            }

            Apply(Inventory.GetFirstItem(_selectedItem));
            // After Apply, the inventory's items are copied back into the run's data so the action
            // lasts past this screen.
            Game.Instance.Data.Items = Inventory.GetAllItems();
            // The selection is cleared so the next action needs a fresh pick; Update then hides
            // the preview and the button.
            Inventory.SelectionGroup.SetSelectedItem(null);
            _selectedItem = null;

            // The floor keeps the count at zero when the buy was paid rather than free.
            _coupons = Mathf.Max(0, _coupons - 1);
            BuyButton.UpdateCost(_coupons > 0 ? 0 : _cost);
            AudioSystem.PlaySoundEffect(Sound, Vector3.zero);
        }
    }
}
