// Stand-in for the engine's 2D joints and effectors (UnityEngine): state read by Physics2D.Simulate.
namespace UnityEngine
{
    public enum JointBreakAction2D
    {
        Disable = 2,
        Destroy = 3
    }

    public struct JointAngleLimits2D
    {
        public float min;
        public float max;
    }

    public struct JointMotor2D
    {
        public float motorSpeed;
        public float maxMotorTorque;
    }

    /// <summary>
    /// Holds the connected body at the offset it had when the joint was created or enabled; a
    /// joint without a connected body holds nothing. Breaks when the held body's load (its weight
    /// and the forces on it) exceeds breakForce.
    /// </summary>
    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public float breakForce = float.PositiveInfinity;
        public JointBreakAction2D breakAction = JointBreakAction2D.Disable;
        internal Rigidbody2D _capturedWith;
        internal int _lastStep = -2;
        internal bool _hasReference;
        internal bool _broken;
        internal Vector2 _offset;
        internal float _referenceAngle;

        internal Rigidbody2D Body => GetComponent<Rigidbody2D>();
    }

    public class AnchoredJoint2D : Joint2D
    {
        public bool autoConfigureConnectedAnchor = true;
    }

    public class FixedJoint2D : AnchoredJoint2D
    {
    }

    /// <summary>Turns its body about the body's own origin by the motor speed (degrees a second), within the limits when they are set.</summary>
    public class HingeJoint2D : AnchoredJoint2D
    {
        public JointMotor2D motor = new JointMotor2D { maxMotorTorque = 10000f };
        public JointAngleLimits2D limits;
        internal float _angle;

        public float jointAngle => _angle;
    }

    public enum EffectorForceMode2D
    {
        Constant = 0,
        InverseLinear = 1,
        InverseSquared = 2
    }

    /// <summary>Pushes the dynamic bodies touching its GameObject's colliders marked usedByEffector.</summary>
    public class Effector2D : Behaviour
    {
        public bool useColliderMask = true;
        public int colliderMask = -1;
    }

    /// <summary>Positive magnitude pushes away from the effector's collider centre, negative pulls.</summary>
    public class PointEffector2D : Effector2D
    {
        public float forceMagnitude;
        public float distanceScale = 1f;
        public EffectorForceMode2D forceMode;
    }

    /// <summary>Pushes along forceAngle (degrees, turned with the effector's rotation).</summary>
    public class AreaEffector2D : Effector2D
    {
        public float forceAngle;
        public float forceMagnitude;
    }

    /// <summary>Lifts by fluid density times the area below the top of its colliders, against gravity, with drag.</summary>
    public class BuoyancyEffector2D : Effector2D
    {
        public float density = 1f;
    }
}
