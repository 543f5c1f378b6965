/*
 * Lists the modifiers a difficulty level can apply, with None as 0; numbers are implicit, so
 * inserting a member would shift the value of every member after it.
 */
using System;

namespace Gameplay.Difficulty
{
    [Serializable]
    public enum EDifficultyModifierType
    {
        None,
        IncreaseEnemyDamage,
        IncreaseEnemyHealth,
        DecreasePlayerHealth,
        AddItemsToStarterDeck,
        IncreaseUpgradeCost,
        DoubleBosses,
        ExecuteAbilities,
        BossHealingReduction,
        ReducedPerkChoices,
        IncreaseRerollCost,
        IncreaseRecycleCost,
        IncreaseTransmuteCost,
        IncraseGambleCost,
        RemoveHealFromGranny,
        ItemCooldown,
        IncreaseBossHealth
    }
}
