/*
 * Tags that link an item to a mechanic or material, with None as 0; numbers are implicit and
 * follow declaration order, so new tags belong at the end to keep the values already stored.
 */
using System;

namespace Gameplay.Items.Settings
{
    [Serializable]
    public enum EItemTag
    {
        None,
        DealDamage,
        ReduceDamage,
        Block,
        Strength,
        Healing,
        CriticalHits,
        Poison,
        Coins,
        Pets,
        Water,
        HaveMoreItems,
        HaveLessItems,
        SelfDamage,
        Buffs,
        Fluff,
        Frost,
        Spikes,
        Dodge,
        PickupOneItem,
        PickupManyItems,
        Metal,
        Plastic,
        Glass,
        Cloth,
        Ice,
        Wood,
        Lucky,
        Burning,
        ShrinkItems,
        HauntedItems,
        TransmuteItems,
    }
}
