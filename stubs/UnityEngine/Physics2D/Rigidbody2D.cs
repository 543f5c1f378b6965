// Stand-in for the engine's Rigidbody2D, its enums and PhysicsMaterial2D (UnityEngine): a plain body moved by Physics2D.Simulate.
using System;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public enum RigidbodyInterpolation2D
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    /// <summary>Friction and bounce are not simulated; the material is only kept.</summary>
    public class PhysicsMaterial2D : Object
    {
    }

    /// <summary>
    /// Dynamic bodies take gravity, forces and their velocity each fixed step and stop at other
    /// colliders; kinematic bodies move only by MovePosition/MoveRotation or their velocity.
    /// No rotation dynamics: angularVelocity and angularDamping are kept only.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public float gravityScale = 1f;
        public float linearDamping;
        public float angularDamping = 0.05f;
        public float angularVelocity;
        public bool useAutoMass;
        public RigidbodyInterpolation2D interpolation;
        public PhysicsMaterial2D sharedMaterial;
        private float _mass = 1f;
        private Vector2 _velocity;
        internal Vector2 _force;
        internal Vector2? _movePosition;
        internal float? _moveRotation;
        internal bool _asleep;
        internal bool _grabbed;
        internal Vector2 _stepVelocity;

        /// <summary>With useAutoMass: density times area of the body's solid colliders.</summary>
        public float mass
        {
            get
            {
                if (!useAutoMass)
                {
                    return _mass;
                }
                float sum = 0f;
                foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
                {
                    if (c.enabled && !c.isTrigger && c.attachedRigidbody == this)
                    {
                        sum += c.density * c.Area();
                    }
                }
                return Math.Max(sum, 0.0001f);
            }
            set => _mass = Math.Max(value, 0.0001f);
        }

        public Vector2 linearVelocity
        {
            get => _velocity;
            set
            {
                _velocity = value;
                _asleep = false;
            }
        }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>Degrees about z.</summary>
        public float rotation
        {
            get => transform.rotation.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0, 0, value);
        }

        /// <summary>Moves the body there in the next fixed step.</summary>
        public void MovePosition(Vector2 position)
        {
            _movePosition = position;
            _asleep = false;
        }

        public void MoveRotation(float angle) => _moveRotation = angle;

        public void MoveRotation(Quaternion rotation) => _moveRotation = rotation.eulerAngles.z;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic)
            {
                return;
            }
            _asleep = false;
            if (mode == ForceMode2D.Impulse)
            {
                _velocity += force / mass;
            }
            else
            {
                _force += force;
            }
        }

        /// <summary>Stops the body until a force, a velocity, a move or a carrying body wakes it.</summary>
        public void Sleep()
        {
            _asleep = true;
            _velocity = Vector2.zero;
            angularVelocity = 0f;
        }
    }
}
