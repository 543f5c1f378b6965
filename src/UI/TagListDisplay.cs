/*
 * Rebuilds the labels from the item's setting each time it is called, one label per tag.
 */
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using TMPro;
using UnityEngine;
using Utils;

namespace UI
{
    /// <summary>
    /// Lists an item's tags as localized labels.
    /// </summary>
    public class TagListDisplay : MonoBehaviour
    {
        public RectTransform ListParent;
        public TextMeshProUGUI TagPrefab;

        public void Init(PickupItemData item)
        {
            // Removes the previous item's labels so repeated calls do not stack them.
            ListParent.DestroyAllChildren();
            foreach (EItemTag tag in item.Setting.Tags)
            {
                // A tag list holding only None shows no labels.
                if (tag != EItemTag.None)
                {
                    Instantiate(TagPrefab, ListParent).text = tag.ToLocalizedString();
                }
            }
        }
    }
}
