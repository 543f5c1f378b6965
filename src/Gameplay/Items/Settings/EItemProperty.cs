/*
 * Each property is one bit, so a value can combine several: Ethereal | Lucky is 1 + 4 = 5, and
 * None (0) means no property.
 */
using System;

namespace Gameplay.Items.Settings
{
    [Serializable]
    [Flags]
    public enum EItemProperty
    {
        None = 0,
        Ethereal = 1 << 0,
        Brittle = 1 << 1,
        Lucky = 1 << 2,
    }
}
