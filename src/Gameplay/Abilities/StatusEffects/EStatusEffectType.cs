/*
 * Classifies a status effect as either a Buff (0) or a Debuff (1).
 */
using System;

namespace Gameplay.Abilities.StatusEffects
{
    [Serializable]
    public enum EStatusEffectType
    {
        Buff,
        Debuff
    }
}
