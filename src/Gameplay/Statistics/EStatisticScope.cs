/*
 * The span a statistic covers: a turn, a fight, a floor or a whole run.
 */
using System;

namespace Gameplay.Statistics
{
    [Serializable]
    public enum EStatisticScope
    {
        Turn,
        Fight,
        Floor,
        Run
    }
}
