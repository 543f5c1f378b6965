/*
 * Serializable tuning for the anti-gravity claw; Gravity is a 2D vector, so it sets both direction
 * and strength.
 */
using System;
using UnityEngine;

namespace Gameplay.Claws.Settings
{
    [Serializable]
    public struct AntiGravityClawSettings
    {
        public float MoveSpeed;
        public Vector2 Gravity;
        public float GravityChangeTime;
        public float WaitToMoveTime;
    }
}
