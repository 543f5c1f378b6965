/*
 * Serializable tuning for the normal claw: drop, pickup and move speeds, open and close speeds,
 * grip strength while picking and while moving, and closing time.
 */
using System;

namespace Gameplay.Claws.Settings
{
    [Serializable]
    public struct NormalClawSettings
    {
        public float DropSpeed;
        public float PickupSpeed;
        public float MoveSpeed;
        public float ClawCloseSpeed;
        public float ClawOpenSpeed;
        public float ClawStrengthPicking;
        public float ClawStrengthMoving;
        public float ClawClosingTime;
    }
}
