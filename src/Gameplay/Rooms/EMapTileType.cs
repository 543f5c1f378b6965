/*
 * Kinds of map tile. Nothing (0) and Empty (1) are separate values, and the other members name the
 * entrance, the exit and the room kinds, numbered in declaration order.
 */
using System;

namespace Gameplay.Rooms
{
    [Serializable]
    public enum EMapTileType
    {
        Nothing,
        Empty,
        Entrance,
        Exit,
        Fight,
        Healing,
        Bossfight,
        Shredder,
        Gambling,
        FortuneTeller,
        Abyss,
        HardFight,
        UpgradeSmith,
        PerkReward,
        Alchemist,
        MysteryClawMachine,
        GrannyLair,
        GrannyFight,
    }
}
