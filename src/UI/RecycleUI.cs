using System.Collections;
using System.Linq;
using Gameplay;
using Gameplay.Items.Settings;
using Platforms;
using static Platforms.Runtime;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Shredder screen: the player removes items from the deck for a price. Each shredder coupon
    /// perk makes one removal of the visit free.
    /// </summary>
    public class RecycleUI : MonoBehaviour
    {
        public ItemDeckDisplay Inventory;
        public Transform PreviewParent;
        public BigItemDisplay SelectedItemDisplay;
        public BuyButton RecycleButton;
        public ExposedButton FinishButton;

        private bool _finished;
        private bool _justBecameActive;
        private ItemDisplay _selectedItem;
        private int _coupons;
        private double _cost;

        public void OnEnable()
        {
            _justBecameActive = true;
            RecycleButton.OnBuySuccessful += RecycleButtonClicked;
        }

        public void OnDisable()
        {
            RecycleButton.OnBuySuccessful -= RecycleButtonClicked;
        }

        public void Init()
        {
            _justBecameActive = true;
            gameObject.SetActive(true);
            _finished = false;
            _selectedItem = null;

            Inventory.Init(Game.Instance.Data.Items.ToList());
            _coupons = Game.GetAllSpecialPerks(ESpecialPerkEffect.ShredderCoupon).Count;
            _cost = Game.Instance.CalculateRecycleCost();
            RecycleButton.Init(Configuration.MainCurrency, _coupons > 0 ? 0 : _cost);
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
            if (selected != _selectedItem)
            {
                _selectedItem = selected;
                if (selected != null)
                {
                    SelectedItemDisplay.Init(Inventory.GetFirstItem(selected), false, false, false);
                }
            }

            if (FinishButton.Clicked(true, true))
            {
                _finished = true;
            }

            PreviewParent.gameObject.SetActive(_selectedItem != null);
            RecycleButton.gameObject.SetActive(_selectedItem != null);
        }

        private void RecycleButtonClicked()
        {
            if (_selectedItem == null)
            {
                return;
            }

            Inventory.RemoveItem(Inventory.GetFirstItem(_selectedItem));
            Game.Instance.Data.Items = Inventory.GetAllItems();
            Inventory.SelectionGroup.SetSelectedItem(null);
            _selectedItem = null;

            _coupons = Mathf.Max(0, _coupons - 1);
            RecycleButton.UpdateCost(_coupons > 0 ? 0 : _cost);
            AudioSystem.PlaySoundEffect(Configuration.AudioSettings.ShredderSound, Vector3.zero);
        }
    }
}
