/*
 * Map kinds: None, Fight, Rest or Bossfight.
 */
using System;

namespace Gameplay.Rooms.Settings
{
    [Serializable]
    public enum EMapType
    {
        None,
        Fight,
        Rest,
        Bossfight
    }
}
