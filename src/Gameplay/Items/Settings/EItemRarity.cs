/*
 * Item rarity tiers, with DontDrop as 0 below Normal, Rare and Epic.
 */
using System;

namespace Gameplay.Items.Settings
{
    [Serializable]
    public enum EItemRarity
    {
        DontDrop,
        Normal,
        Rare,
        Epic
    }
}
