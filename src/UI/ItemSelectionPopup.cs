/*
 * Modal list that lets the player pick one item and reports the choice through GetSelectedItem and
 * HasBeenClosed. Show is a coroutine: it opens the popup, fills ItemList, optionally with an empty
 * entry first, and yields each frame until _selectionDone is set. Update sets that flag when the
 * group's selection changes, when the player submits, or when the close button is pressed, and
 * keeps the big preview showing the hovered item, or else the selected one. Choosing the empty
 * entry gives a null result.
 */
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Platforms;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    public class ItemSelectionPopup : MonoBehaviour
    {
        public ItemSelectionGroup SelectionGroup;
        public ItemDeckDisplay ItemList;
        public BigItemDisplay ItemDisplay;

        public ExposedButton CloseButton;

        /// <summary>
        /// When true, the list starts with an entry generated from EmptyItem; choosing it yields
        /// null.
        /// </summary>
        public bool HasEmptyItem;
        public PickupItemSetting EmptyItem;
     
        /// <summary>
        /// Result of the selection, null for nothing or the empty entry.
        /// </summary>
        private PickupItemData _currentItem;

        private bool _selectionDone;
        /// <summary>
        /// Set when the close button ended the selection, so callers can keep their old value.
        /// </summary>
        internal bool HasBeenClosed;

        internal PickupItemData GetSelectedItem => _currentItem;

        public IEnumerator Show(List<PickupItemData> items)
        {
            gameObject.SetActive(true);
            // Clears the group's leftover selection, so the old choice is not taken as a new one
            // on the first Update.
            SelectionGroup.SetSelectedItem(null);


            List<PickupItemData> displayItems = new List<PickupItemData>();
            if (HasEmptyItem)
            {
                displayItems.Add(EmptyItem.GenerateData(false));
            }
            displayItems.AddRange(items);
            
            ItemList.Init(displayItems);

            _currentItem = null;
            ItemDisplay.Show(false);
            _selectionDone = false;
            HasBeenClosed = false;

            ItemList.IsSelected = true;

            // Update ends this loop; the extra frame after it lets the last input settle before
            // the object is disabled.
            while (!_selectionDone)
            {
                yield return true;
            }
            
            ItemDisplay.Show(false);

            yield return true;
            gameObject.SetActive(false);
        }

        protected void Update()
        {
            if (!IsShown())
            {
                return;
            }

            // Controller and keyboard users always keep focus on the list.
            if (Runtime.CurrentControlScheme != EControlScheme.Mouse)
            {
                ItemList.IsSelected = true;
            }

            PickupItemData selectedItemData = null;
            if (SelectionGroup.SelectedItem != null)
            {
                selectedItemData = SelectionGroup.SelectedItem.Item;
            }
            // The hovered item wins over the selected one for the preview, so the preview follows
            // the pointer.
            if (SelectionGroup.HoveredItem != null)
            {
                selectedItemData = SelectionGroup.HoveredItem.Item;
            }

            // A new selection in the group ends the popup at once; the empty entry is turned into
            // null.
            if (SelectionGroup.SelectedItem != null && SelectionGroup.SelectedItem.Item != _currentItem)
            {
                if (selectedItemData == null || (HasEmptyItem && selectedItemData.Setting == EmptyItem))
                {
                    _currentItem = null;
                }
                else
                {
                    _currentItem = SelectionGroup.SelectedItem.Item;   
                }

                _selectionDone = true;
            }

            if (selectedItemData != null && selectedItemData != _currentItem)
            {
                ItemDisplay.Show(true);
                ItemDisplay.Init(selectedItemData, false, false, false);
            }
            else if (selectedItemData == null)
            {
                _currentItem = null;
                ItemDisplay.Show(false);
            }

            ItemDisplay.ShowDetailsButtonActive = !Platforms.Runtime.Instance.ItemDetails.IsShown() && IsShown() && selectedItemData != null && 
                                                  Runtime.CurrentControlScheme != EControlScheme.Mouse;
            // Skins never show the details button.
            if (selectedItemData != null && selectedItemData.Setting.Type == EPickupItemType.Skin)
            {
                ItemDisplay.ShowDetailsButtonActive = false;
            }

            if (!Platforms.Runtime.Instance.ItemDetails.IsShown() && CloseButton.Clicked())
            {
                _selectionDone = true;
                HasBeenClosed = true;
            }

            Player player = ReInput.players.GetPlayer(0);
            // Submit is the confirm button, read only while the list has focus and the details
            // view is closed.
            if (ItemList.IsSelected && !Platforms.Runtime.Instance.ItemDetails.IsShown() && player.GetButtonUp(RewiredConsts.Action.UISubmit))
            {
                // Submit takes the previewed item, so a hovered entry is chosen even if not
                // selected; the empty entry again gives null.
                if (selectedItemData == null || (HasEmptyItem && selectedItemData.Setting == EmptyItem))
                {
                    _currentItem = null;
                }
                else
                {
                    _currentItem = selectedItemData;   
                }
                _selectionDone = true;
            }
        }

        public bool IsShown()
        {
            return gameObject.activeInHierarchy;
        }
    }
}
