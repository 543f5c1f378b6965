/*
 * Tracks which ItemDisplay in a group is selected and which is hovered, and drives an optional
 * tooltip from them. A click on a non-null item always raises ItemClicked, but SelectionChanged
 * fires only when the selection really changes and NoSelection is off. Hovering shows the hovered
 * item's tooltip, ending the hover hides it, and the next Update shows the selected item's tooltip
 * again if there is one.
 */
using Gameplay;
using Gameplay.Items.Data;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace UI
{
    public class ItemSelectionGroup : MonoBehaviour
    {
        internal event Action<ItemDisplay> ItemClicked;
        internal event Action<ItemDisplay> SelectionChanged;

        /// <summary>
        /// When true, no item is ever stored as selected and IsItemSelected always returns false,
        /// though ItemClicked still fires.
        /// </summary>
        public bool NoSelection = false;

        [FormerlySerializedAs("Tooltip")] public ToolTip SelectedItemTooltip = null;

        internal ItemDisplay SelectedItem;
        internal ItemDisplay HoveredItem;

        public void SetSelectedItem(ItemDisplay item)
        {
            if (item != null)
            {
                ItemClicked?.Invoke(item);
            }

            // Passing null clears the selection and raises SelectionChanged with null if something
            // was selected.
            if (!NoSelection && SelectedItem != item)
            {
                SelectedItem = item;
                SelectionChanged?.Invoke(item);
            }
        }
        public bool IsItemSelected(ItemDisplay item)
        {
            if (NoSelection)
            {
                return false;
            }

            return item == SelectedItem;
        }
        
        /// <summary>
        /// Shows the selected item's tooltip again whenever it is hidden, for example after
        /// SetHoveredItem(null) hid it.
        /// </summary>
        public void Update()
        {
            if (SelectedItem != null && SelectedItemTooltip != null && !SelectedItemTooltip.IsShown())
            {
                SelectedItemTooltip.Show(SelectedItem.Item);
            }
        }

        public void SetHoveredItem(ItemDisplay itemDisplay)
        {
            HoveredItem = itemDisplay;
            if (SelectedItemTooltip != null)
            {
                if (itemDisplay != null)
                {
                    SelectedItemTooltip.Show(itemDisplay.Item, itemDisplay.Count);
                }
                else
                {
                    SelectedItemTooltip.Hide();
                }
            }
        }
        public bool IsItemHovered(ItemDisplay itemDisplay)
        {
            return HoveredItem == itemDisplay;
        }
    }
}
