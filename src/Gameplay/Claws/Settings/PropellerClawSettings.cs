/*
 * Serializable tuning for the propeller claw: move, blow, rotation and sprite spin speeds, plus
 * the blow angle.
 */
using System;

namespace Gameplay.Claws.Settings
{
    [Serializable]
    public struct PropellerClawSettings
    {
        public float MoveSpeed;
        public float BlowSpeed;
        public float BlowAngle;
        public float RotationSpeed;
        public float PropellerSpriteRotationSpeed;
    }
}
