/*
 * Names room sprite kinds: the perk, deck and tooltip backgrounds, the foreground frame, and claw
 * machine parts.
 */
using System;

namespace Gameplay.Rooms
{
    [Serializable]
    public enum ERoomSpriteType
    {
        PerkBackground,
        DeckBackground,
        TooltipBackground,
        ForegroundFrame,
        ClawMachineBackground,
        ClawMachineBasket,
        ClawMachineTube
    }
}
