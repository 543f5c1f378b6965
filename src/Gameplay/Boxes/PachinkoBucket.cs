/*
 * Plain holder for a pachinko bucket's body, trigger, movement limits and speed.
 */
using UnityEngine;

namespace Gameplay.Boxes
{
    public class PachinkoBucket : MonoBehaviour
    {
        public Rigidbody2D Rigidbody;
        public Collider2D Trigger;
        public Transform LeftLimit;
        public Transform RightLimit;
        public float BucketMoveSpeed;
    }
}
