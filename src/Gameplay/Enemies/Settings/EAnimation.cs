/*
 * Names enemy animation states, from Idle (0) to Vanish (5).
 */
using System;

namespace Gameplay.Enemies.Settings
{
    [Serializable]
    public enum EAnimation
    {
        Idle,
        Buff,
        Attack,
        GetHit,
        Death,
        Vanish
    }
}
