/*
 * The sizes an enemy can have: Small, Medium or Large.
 */
using System;

namespace Gameplay.Enemies.Settings
{
    [Serializable]
    public enum EEnemySize
    {
        Small,
        Medium,
        Large
    }
}
