/*
 * Distinguishes a normal run (0) from a daily challenge run (1).
 */
using System;

namespace Gameplay.Difficulty
{
    [Serializable]
    public enum EGameMode
    {
        Normal,
        DailyChallenge
    }
}
