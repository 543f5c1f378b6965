/*
 * Serializable drop, pickup and move speeds for the sticky cane claw.
 */
using System;

namespace Gameplay.Claws.Settings
{
    [Serializable]
    public struct StickyCaneClawSettings
    {
        public float DropSpeed;
        public float PickupSpeed;
        public float MoveSpeed;
    }
}
