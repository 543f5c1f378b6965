/*
 * The kinds of reward an item can grant, from None up to RandomPerk.
 */
using System;

namespace Gameplay.Items.Settings
{
    [Serializable]
    public enum EItemRewardType
    {
        None,
        SpecificItem,
        RandomItemFromList,
        RandomItem,
        RandomPerk,
    }
}
