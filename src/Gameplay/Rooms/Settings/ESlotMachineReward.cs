/*
 * Outcomes of a slot machine, from Coins (0) to UnlockCharacter (4), including Loss.
 */
using System;

namespace Gameplay.Rooms.Settings
{
    [Serializable]
    public enum ESlotMachineReward
    {
        Coins,
        Item,
        Jackpot,
        Loss,
        UnlockCharacter
    }
}
