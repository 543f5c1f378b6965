/*
 * Kinds of pickup item; Item is an alias for Combat, so both equal 0, and Perk follows as 1.
 */
using System;

namespace Gameplay.Items.Settings
{
    [Serializable]
    public enum EPickupItemType
    {
        Combat,
        Item = Combat,
        Perk,
        Healing,
        Filler,
        LuckyPaw,
        Mystery,
        Skin,
        FortuneCard,
        SecretDoorItem,
        DailyChallengePerk
    }
}
