/*
 * Holds one collected pickup: its generated data, an optional deck item, a use counter and several
 * flags. The constructor sets only ItemData.
 */
using Gameplay.Items.Settings;
using UnityEngine;

namespace Gameplay.Items.Data
{
    public class CollectedItemData
    {
        public bool PickedUpAlone;
        public bool UpdateDeckItemAfterUse;
        public bool FirstItem;
        public int UseCount = 0;
        public PickupItemData ItemData;
        public PickupItemData DeckItem;
        
        public CollectedItemData(PickupItemData data)
        {
            this.ItemData = data;
        }
    }
}
