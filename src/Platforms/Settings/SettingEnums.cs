/*
 * Two settings enums: an Off/On switch with Off as 0, and the game speed levels Normal, Fast and
 * Ultra.
 */
using System;

namespace Platforms.Settings
{
    [Serializable]
    public enum OnOff
    {
        Off,
        On
    }

    [Serializable]
    public enum GameSpeed
    {
        Normal,
        Fast,
        Ultra
    }
}
