/*
 * Serializable pickup speed, move speed and shoot force for the harpoon claw.
 */
using System;

namespace Gameplay.Claws.Settings
{
    [Serializable]
    public struct HarpoonClawSettings
    {
        public float PickupSpeed;
        public float MoveSpeed;
        public float ShootForce;
    }
}
