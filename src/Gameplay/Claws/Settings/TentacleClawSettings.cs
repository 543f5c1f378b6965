/*
 * Serializable drop, pickup and move speeds plus tentacle force for the tentacle claw.
 */
using System;

namespace Gameplay.Claws.Settings
{
    [Serializable]
    public struct TentacleClawSettings
    {
        public float DropSpeed;
        public float PickupSpeed;
        public float MoveSpeed;
        public float TentacleForce;
    }
}
