/*
 * Whose values an evaluation reads: the player, the first or last enemy, or the previous or
 * current target.
 */
using System;

namespace Gameplay.Values
{
    [Serializable]
    public enum EEvaluationTarget
    {
        Player,
        FirstEnemy,
        LastEnemy,
        PreviousTarget,
        CurrentTarget
    }
}
