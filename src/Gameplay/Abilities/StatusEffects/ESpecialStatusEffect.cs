/*
 * Names special behaviours a status effect can have, with None as 0; numbers are implicit and
 * follow declaration order, so a new member belongs at the end.
 */
using System;

namespace Gameplay.Abilities.StatusEffects
{
    [Serializable]
    public enum ESpecialStatusEffect
    {
        None,
        ReduceIncomingDamageTo1,
        ReflectAttack,
        BlockNotReset,
        AvoidAttack,
        IncreaseMissChance,
        ReduceDamageDealt,
        IncreaseDamageTaken,
        IncreaseDamageDealt,
        IncreaseAttackDamage,
        IncreaseCritChance,
        DecreaseAttackDamage,
        ReflectAllAttacks,
        IncreaseLuckyChance,
    }
}
