/*
 * Names the statistics that can be recorded, from EnemiesKilled (0) to HighestItemUseCount (16);
 * numbers are implicit, so new types belong at the end.
 */
using System;

namespace Gameplay.Statistics
{
    [Serializable]
    public enum EStatisticType
    {
        EnemiesKilled,
        TotalAttackDamageDealt,
        TotalDamageAvoided,
        TotalSelfDamageDealt,
        TotalBlockGained,
        TotalStrengthGained,
        TotalDamageReflected,
        TotalAmountHealed,
        HighestBlock,
        HighestStrength,
        TotalTimeInSeconds,
        TotalCoinsGained,
        HighestCoinAmount,
        ItemsRerolled,
        FloorReached,
        TotalTimesWaterFilled,
        HighestItemUseCount,
    }
}
