/*
 * Lucky wheel reward kinds; Item (0) is the only member.
 */
using System;

namespace Gameplay.Rooms.Settings
{
    [Serializable]
    public enum ELuckyWheelReward
    {
        Item
    }
}
