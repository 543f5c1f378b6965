/*
 * Names the kind of target an ability effect applies to, from None (0) to ItemEffect (7).
 */
using System;

namespace Gameplay.Abilities
{
    [Serializable]
    public enum EEffectTargetType
    {
        None = 0,
        Layer = 1,
        Materials = 2,
        Items = 3,
        ItemGroup = 4,
        AllItems = 5,
        ItemType = 6,
        ItemEffect = 7
    }
}
