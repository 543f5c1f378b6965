/*
 * One selectable reward card inside an ItemRewardSelectionTab. It shows an item through
 * BigItemDisplay and flips its IsPicked flag on click, asking the parent tab through CanPick
 * before it picks. Each frame it shows the single- or multi-select marker for the picked state,
 * keeps the details button visible only while focused or under mouse control, and scales up while
 * hovered or focused. The parent reads IsPicked to enable its take button and to collect the
 * chosen items.
 */
using DG.Tweening;
using Gameplay.Items.Data;
using UnityEngine;
using UnityEngine.UI;

namespace UI.TabbedPopup
{
    public class ItemRewardDisplay : ExposedButton
    {
        public BigItemDisplay ItemDisplay;
        public GameObject MultiSelectGameObject;
        public GameObject SingleSelectGameObject;
        internal bool IsPicked;

        private PickupItemData _item;
        private ItemRewardSelectionTab _parent;
        private bool _wasScaledUp;
        private bool _multiSelect;

        public void Init(ItemRewardSelectionTab parent, PickupItemData item, bool multiSelect)
        {
            _parent = parent;
            _item = item;
            _multiSelect = multiSelect;
            _wasScaledUp = false;
            ItemDisplay.Init(item, false, false, true);
        }

        protected override void Update()
        {
            base.Update();       
            if (!Application.isPlaying)
            {
                return;
            }

            ItemDisplay.ShowDetailsButtonActive = IsSelected() || Platforms.Runtime.CurrentControlScheme == Platforms.EControlScheme.Mouse;
            
            // With a gamepad or keyboard, opening the details stores this card on the parent so
            // that OnLayerSelected can give focus back to it afterwards.
            if(ItemDisplay.ShowDetailsButton.Clicked(false, true) && Platforms.Runtime.CurrentControlScheme != Platforms.EControlScheme.Mouse)
            {
                _parent.LastSelectedButton = this;
            }
            
            if (Clicked())
            {
                if (!IsPicked)
                {
                    // In single-pick mode CanPick first clears every card's flag, so this pick
                    // replaces the earlier one; in multi-pick mode it refuses once the quota is
                    // reached.
                    if (_parent.CanPick(this))
                    {
                        IsPicked = true;
                    }
                }
                else
                {
                    // Unpicking needs no permission from the parent.
                    IsPicked = false;
                }
            }

            if (_multiSelect)
            {
                SingleSelectGameObject.SetActive(false);
                MultiSelectGameObject.SetActive(IsPicked);
            }
            else
            {
                SingleSelectGameObject.SetActive(IsPicked);
                MultiSelectGameObject.SetActive(false);
            }

            if (!_wasScaledUp)
            {
                if (IsHovered || IsSelected())
                {
                    transform.DOScale(new Vector3(1.05f, 1.05f, 1f), 0.1f);
                    _wasScaledUp = true;
                    // Returning here skips the scale-down check in the same frame that the
                    // scale-up tween started.
                    return;
                }
            }

            if (_wasScaledUp)
            {
                if (!IsHovered && !IsSelected())
                {
                    transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.2f);
                    _wasScaledUp = false;
                }
            }
        }
    }
}
