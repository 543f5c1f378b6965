/*
 * Whom a perk ability targets: the fighter, the pet or the enemies.
 */
using System;

namespace Gameplay.Items.Settings
{
    [Serializable]
    public enum EPerkAbilityTarget
    {
        Fighter,
        Pet,
        Enemies
    }
}
