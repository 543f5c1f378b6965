/*
 * Lets the player transmute one inventory item into a different material, with a before-and-after
 * preview. Init copies Game.Instance.Data.Items into the Inventory display, counts alchemist
 * coupon perks and prices the transmute button. Update then follows the inventory selection,
 * rebuilds the material chooser without the item's current material and refreshes the preview. A
 * successful buy swaps the previewed items, writes the inventory back to the game data and may
 * unlock an achievement. ShowAndWait yields until the finish button is clicked, then hides the
 * panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay;
using Gameplay.Items.Settings;
using Gameplay.Items.Data;
using Gameplay.Rooms.Settings;
using Platforms;
using Platforms.Achievements;
using static Platforms.Runtime;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class AlchemistUI : MonoBehaviour
    {
        public ItemDeckDisplay Inventory;
        public Transform TransmutePreviewParent;
        public MaterialChooser MaterialChooser;
        public BigItemDisplay BeforeItem, AfterItem;

        public BuyButton TransmuteButton;

        public ExposedButton FinishButton;

        private bool _finished;

        private RoomSetting _room;
        private ItemDisplay _selectedItem;
        /// <summary>
        /// Set by Init and OnEnable. The first OnLayerSelected call afterwards leaves the inventory
        /// selection alone, and later calls select it.
        /// </summary>
        private bool _justBecameActive;
        /// <summary>
        /// Free transmutes left. While this is above zero the button price is 0 instead of
        /// _transmuteCost.
        /// </summary>
        private int _transmuteCoupons;
        private double _transmuteCost;

        public void OnEnable()
        {
            _justBecameActive = true;

            // The handlers are added here and removed in OnDisable, so a disabled panel reacts to
            // neither the button nor the chooser.
            TransmuteButton.OnBuySuccessful += TransmuteButtonClicked;
            MaterialChooser.OnMaterialChanged += MaterialChanged;
        }

        public void OnDisable()
        {
            TransmuteButton.OnBuySuccessful -= TransmuteButtonClicked;
            MaterialChooser.OnMaterialChanged -= MaterialChanged;
        }

        public void Init()
        {
            _justBecameActive = true;

            // If the object was inactive, activating it runs OnEnable, which subscribes the button
            // and chooser events before they are initialised below.
            gameObject.SetActive(true);

            _finished = false;

            Inventory.Init(Game.Instance.Data.Items.ToList(), null, null, null);

            _transmuteCoupons = Game.GetAllSpecialPerks(ESpecialPerkEffect.AlchemistCoupon).Count;

            _room = Game.GetCurrentRoom();

            _transmuteCost = Game.Instance.CalculateTransmuteCost();

            // Any coupon makes the first transmute free. With no coupons, the computed cost is
            // shown.
            double cost = _transmuteCoupons > 0 ? 0 : _transmuteCost;
            TransmuteButton.Init(Configuration.MainCurrency, cost);
            
            MaterialChooser.Init(Configuration.ItemMaterials.ToList(), null);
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
                // Yields once per frame. _finished is set only by FinishButtonClicked, which
                // Update calls.
                yield return true;
            }
            gameObject.SetActive(false);
        }

        public void Update()
        {
            // With a gamepad the inventory is forced to be selected every frame.
            if (Platforms.Runtime.CurrentControlScheme == EControlScheme.Gamepad)
            {
                Inventory.IsSelected = true;
            }
            
            if (Inventory.SelectionGroup.SelectedItem != null)
            {
                // The chooser and preview are rebuilt only when the selection changes, not every
                // frame.
                if (_selectedItem != Inventory.SelectionGroup.SelectedItem)
                {
                    _selectedItem = Inventory.SelectionGroup.SelectedItem;

                    var materials = Configuration.ItemMaterials.ToList();
                    // An item is never offered the material it already has.
                    materials.Remove(_selectedItem.Item.Material);

                    var selectedMaterial = MaterialChooser.GetSelectedMaterial();
                    // The previous material choice is kept if it is still offered. If the newly
                    // selected item is already made of that material, the choice is cleared
                    // instead.
                    if (materials.Contains(selectedMaterial))
                    {
                        MaterialChooser.Init(materials, selectedMaterial);
                    }
                    else
                    {
                        MaterialChooser.Init(materials, null);
                    }

                    InitUpgradePreview();
                }
            }
            else
            {
                _selectedItem = null;
            }

            if (FinishButton.Clicked(true, true))
            {
                FinishButtonClicked();
            }

            TransmutePreviewParent.gameObject.SetActive(_selectedItem != null);
        }

        private void MaterialChanged(ItemMaterialSetting material)
        {
            InitUpgradePreview();
        }

        private void InitUpgradePreview()
        {
            if (_selectedItem != null)
            {
                PickupItemData item = Inventory.GetFirstItem(_selectedItem);
                if (item != null)
                {
                    BeforeItem.Init(item, false, false, false);

                    // The after item is a duplicate, so the inventory entry keeps its material
                    // until the transmute is bought.
                    PickupItemData duplicatedItem = item.CreateDuplicate();
                    duplicatedItem.Material = MaterialChooser.GetSelectedMaterial();
                    AfterItem.Init(duplicatedItem, false, false, false);
                }
            }
        }

        private void FinishButtonClicked()
        {
            _finished = true;
        }

        private void TransmuteButtonClicked()
        {
            if (_selectedItem != null)
            {
                // One coupon is spent, and the count is clamped at zero so paid transmutes cannot
                // drive it negative. With 2 coupons, the first two transmutes cost 0 and the third
                // costs _transmuteCost. With 0 coupons, the count stays 0.
                _transmuteCoupons--;

                if (_transmuteCoupons <= 0)
                {
                    _transmuteCoupons = 0;
                }

                double cost = _transmuteCoupons > 0 ? 0 : _transmuteCost;
                TransmuteButton.UpdateCost(cost);

                // The before item is removed and the after item added rather than edited in place.
                // The game data is then replaced with the whole inventory list.
                Inventory.RemoveItem(BeforeItem.Item);
                Inventory.AddItem(AfterItem.Item);

                Game.Instance.RegisterChosenItem(AfterItem.Item.Setting);

                Game.Instance.Data.Items = Inventory.GetAllItems();

                // Clearing the selection makes the next Update treat the inventory's current
                // selection as new, so it rebuilds the chooser and preview.
                _selectedItem = null;

                AudioSystem.PlaySoundEffect(Configuration.AudioSettings.TransmuteSound, Vector3.zero);

                // The check runs only while Augmentus is locked, and it requires every item in the
                // game data to report HasBeenTransmuted.
                if (Configuration.AchievementSetting.Augmentus.IsLocked)
                {
                    if (Game.Instance.Data.Items.All(i => i.HasBeenTransmuted()))
                    {
                        AchievementSystem.UnlockAchievement(EAchievement.UnlockAugmentus);
                        ProgressData.UnlockItem(Configuration.AchievementSetting.Augmentus);
                    }
                }
            }
        }
    }
}
