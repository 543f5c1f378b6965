/*
 * Scrollable item list. Init stores the item-to-count dictionary and rebuilds one ItemDisplay per
 * entry, passing the count as the last argument and keeping the background child. Axis scrolling
 * is inherited from ScrollingList.
 */
using System.Collections.Generic;
using Gameplay.Items.Data;
using TMPro;
using Utils;
using UnityEngine;

namespace UI {
    public class SimpleItemList : ScrollingList {
        public GameObject ListBackground;
        public RectTransform ItemListParent;
        public ItemDisplay ItemPrefab;
        
        private TextMeshProUGUI _label;
        Dictionary<PickupItemData, int> _items;

        public void Init(Dictionary<PickupItemData, int> items) {
            _items = items;
            FillItemList();
        }

        private void FillItemList() {
            // Every child except ListBackground is destroyed, so calling Init again refreshes the
            // list.
            ItemListParent.DestroyAllChildrenExceptOne(ListBackground);

            foreach (var pair in _items) {
                ItemDisplay display = Instantiate(ItemPrefab, ItemListParent);
                display.Init(null, pair.Key, Platforms.Runtime.Instance.MouseToolTip, pair.Value);
            }
        }
    }
}
