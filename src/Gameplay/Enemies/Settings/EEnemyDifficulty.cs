/*
 * Sorts enemies into easy, medium and hard tiers, each with a boss tier, plus DontSpawn.
 */
using System;

namespace Gameplay.Enemies.Settings
{
    [Serializable]
    public enum EEnemyDifficulty
    {
        Easy,
        Medium,
        Hard,
        EasyBoss,
        MediumBoss,
        HardBoss,
        DontSpawn
    }
}
