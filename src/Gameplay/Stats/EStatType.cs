/*
 * Stat kinds: health, block, strength and critical hit, with None as 0.
 */
using System;

namespace Gameplay.Stats
{
    [Serializable]
    public enum EStatType
    {
        None,
        Health,
        Block,
        Strength,
        CriticalHit
    }
}
