/*
 * Names the game events an ability can react to. Every member has an explicit number, from 0
 * through 49, with none skipped or reused. Unity stores serialized enums by number, so an existing
 * member's value must not change, and a new trigger should take 50.
 */
using System;

namespace Gameplay.Abilities
{
    [Serializable]
    public enum AbilityTriggerType
    {
        OnTurnStart = 0,
        OnTurnEnd = 1,
        OnGettingAttacked = 2,
        OnAttack = 3,
        OnAbilityUse = 4,
        OnStatusEffectRemoved = 5,
        OnGettingHealed = 6,
        OnBlock = 7,
        OnDeath = 8,
        OnStrengthIncrease = 9,
        OnStrengthDecrease = 10,
        OnBlockIncrease = 11,
        OnBlockDecrease = 12,
        OnCombatStart = 13,
        OnCombatEnd = 14,
        OnClawMachineFill = 15,
        OnDealingHealthDamage = 16,
        OnReceivingHealthDamage = 17,
        OnFloorChange = 18,
        OnStatusEffectAdded = 19,
        OnStatusEffectIncreased = 20,

        OnItemsDropped = 21,
        OnFirstCollectedItemUsed = 22,
        OnItemAddedToClawMachine = 23,
        OnAttackDodged = 24,
        OnRoomEnter = 25,

        OnPetSpawn = 26,
        OnPlayerGettingAttacked = 27,

        OnPetDespawn = 28,

        OnDealingSelfDamage = 29,

        OnPlayerConsumedItem = 30,
        OnLiquidFilledIntoMachine = 31,
        OnSingleItemCollected = 32,

        OnEnemyDespawn = 33,
        OnEnemySpawn = 34,
        
        OnPetGettingAttacked = 35,
        OnCoinsAdded = 36,
        OnCoinsRemoved = 37,

        OnFirstTurnStarted = 38,
        
        /// <summary>
        /// AfterTurnStart (39) and AfterTurnEnd (41) are values of their own, separate from
        /// OnTurnStart (0) and OnTurnEnd (1), so code that compares against one of them does not
        /// match the other.
        /// </summary>
        AfterTurnStart= 39,
        OnFluffCollected = 40,
        AfterTurnEnd = 41,
        
        OnCriticalAttack = 42, 
        OnSuccessfulAttack = 43,
        OnEnemyDiedFromPoison = 44,
        OnReceivingHealthDamageFromDirectAttack = 45,
        OnDealingFireDamage = 46,
        OnLuckyAbilityTriggered = 47,
        OnHauntedItemsCollected = 48,
        OnPlayerItemUsed = 49,
    }
}
