/*
 * Serializable drop, pickup and move speeds plus magnet strength for the magnet claw.
 */
using System;

namespace Gameplay.Claws.Settings
{
    [Serializable]
    public struct MagnetClawSettings
    {
        public float DropSpeed;
        public float PickupSpeed;
        public float MoveSpeed;
        public float MagnetStrength;
    }
}
