/*
 * Serializable tuning for the slingshot claw; MaxBounces is an integer count, while the other
 * fields are floats.
 */
using System;

namespace Gameplay.Claws.Settings
{
    [Serializable]
    public struct SlingShotClawSettings
    {
        public float RotationSpeed;
        public float BallLaunchSpeed;
        public float BallBounceForce;
        public int MaxBounces;
    }
}
