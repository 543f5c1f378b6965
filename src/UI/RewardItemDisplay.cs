/*
 * Shows one reward item through an ItemDisplay wired to the mouse tooltip, with a checkmark that
 * is visible only when the item is not locked.
 */
using Gameplay.Fighters.Settings;
using Gameplay.Items.Settings;
using Platforms;
using UnityEngine;

namespace UI {
    public class RewardItemDisplay : MonoBehaviour {
        public ItemDisplay Item;
        public GameObject UnlockedCheckmark;

        public void Init(PickupItemSetting item) {
            Item.Init(null, item.GenerateData(false), Runtime.Instance.MouseToolTip);
            UnlockedCheckmark.gameObject.SetActive(!item.IsLocked);
        }
    }
}
