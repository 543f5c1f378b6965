/*
 * The three gambling machine kinds: pachinko, lucky wheel and slot machine.
 */
using System;

namespace Gameplay.Rooms
{
    [Serializable]
    public enum EGamblingMachineType
    {
        Pachinko,
        LuckyWheel,
        SlotMachine
    }
}
