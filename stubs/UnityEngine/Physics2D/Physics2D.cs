// Stand-in for the engine's Physics2D (UnityEngine): gravity, queries, the layer collision matrix and the plain fixed step (Simulate) the loop calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Plain 2D physics on world bounds: no rotation dynamics, friction or bounce. Each step moves
    /// the driven bodies (MovePosition, kinematic velocity), lets joints hold their bodies, carries
    /// what rests on or overlaps moved colliders, integrates the free dynamic bodies (a jointed set
    /// of them moves as one) stopping them at solid colliders axis by axis, then sends the trigger
    /// and collision messages.
    /// </summary>
    public static class Physics2D
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = ~(1 << 2);
        /// <summary>Shapes closer than this touch (contacts, messages, resting).</summary>
        internal const float ContactGap = 0.01f;
        private const float Tolerance = 1e-4f;
        private static readonly int[] _layerCollisionMasks = Enumerable.Repeat(-1, 32).ToArray();
        private static Dictionary<(Collider2D, Collider2D), bool> _contacts = new Dictionary<(Collider2D, Collider2D), bool>();
        private static int _step;

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /// <summary>All layers collide until a pair is ignored here.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            foreach ((int a, int b) in new[] { (layer1, layer2), (layer2, layer1) })
            {
                _layerCollisionMasks[a & 31] = ignore ? _layerCollisionMasks[a & 31] & ~(1 << b) : _layerCollisionMasks[a & 31] | (1 << b);
            }
        }

        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results)
        {
            return Fill(Live().Where(c => contactFilter.Accepts(c) && CircleMeets(point, radius, c, c.Aabb())), results);
        }

        /// <summary>Every collider on the ray (triggers too), nearest first; a zero direction hits what holds the origin.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            // Each collider is tested as its world bounding box, so a circle or a turned box is
            // hit at its bounds, and each hit has only its collider, rigidbody and distance set.
            // Unity tests the collider's own shape and also fills in the hit point, normal and
            // fraction.
            return Casts(origin, 0f, direction, distance, layerMask).OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            // The circle is swept against each bounding box grown by the radius on every side, so
            // near a box corner it hits sooner than a round sweep would, and no point, normal or
            // centroid is set. Unity casts the exact circle against the exact shapes.
            return Casts(origin, radius, direction, distance, layerMask).OrderBy(h => h.distance).FirstOrDefault();
        }

        /// <summary>One fixed step of the plain simulation (called by EngineLoop after FixedUpdate).</summary>
        public static void Simulate(float step)
        {
            // This returns nothing and always runs a step. Unity's Physics2D.Simulate returns a
            // bool telling whether the step ran, and it steps only when the simulation mode is set
            // to script.
            new World(step).Run();
            _step++;
        }

        internal static IEnumerable<Collider2D> Live() => GameObject.FindAll<Collider2D>().Where(c => c.enabled);

        internal static bool IsLive(Collider2D c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        internal static bool LayersCollide(Collider2D a, Collider2D b) => (_layerCollisionMasks[a.gameObject.layer & 31] & (1 << b.gameObject.layer)) != 0;

        /// <summary>Two live colliders of different bodies (one at least) whose layers collide and whose shapes touch.</summary>
        internal static bool Touching(Collider2D a, Collider2D b)
        {
            if (!IsLive(a) || !IsLive(b) || a == b || a.attachedRigidbody == b.attachedRigidbody || !LayersCollide(a, b))
            {
                return false;
            }
            return Meet(a, a.Aabb(), b, b.Aabb(), ContactGap);
        }

        /// <summary>Shapes closer than gap (a negative gap asks for that much overlap).</summary>
        internal static bool Meet(Collider2D a, Rect ra, Collider2D b, Rect rb, float gap)
        {
            if (b.IsCircle)
            {
                return CircleMeets(rb.center, rb.width / 2f + gap, a, ra);
            }
            if (a.IsCircle)
            {
                return CircleMeets(ra.center, ra.width / 2f + gap, b, rb);
            }
            return BoxesMeet(ra, rb, gap);
        }

        private static bool BoxesMeet(Rect ra, Rect rb, float gap)
        {
            return ra.xMin < rb.xMax + gap && rb.xMin < ra.xMax + gap && ra.yMin < rb.yMax + gap && rb.yMin < ra.yMax + gap;
        }

        private static bool CircleMeets(Vector2 center, float radius, Collider2D c, Rect box)
        {
            if (c.IsCircle)
            {
                return (box.center - center).magnitude < radius + box.width / 2f;
            }
            Vector2 near = new Vector2(Mathf.Clamp(center.x, box.xMin, box.xMax), Mathf.Clamp(center.y, box.yMin, box.yMax));
            return radius > 0f && (near - center).sqrMagnitude < radius * radius;
        }

        internal static int Fill(IEnumerable<Collider2D> found, Collider2D[] results)
        {
            int count = 0;
            foreach (Collider2D c in found)
            {
                if (count >= results.Length)
                {
                    break;
                }
                results[count++] = c;
            }
            return count;
        }

        internal static Vector2 Rotate(Vector2 v, float degrees)
        {
            float a = degrees * Mathf.Deg2Rad;
            float cos = MathF.Cos(a);
            float sin = MathF.Sin(a);
            return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
        }

        private static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
        }

        private static IEnumerable<RaycastHit2D> Casts(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            foreach (Collider2D c in Live().ToList())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                Rect box = c.Aabb();
                float[] lo = { box.xMin - radius, box.yMin - radius };
                float[] hi = { box.xMax + radius, box.yMax + radius };
                float[] o = { origin.x, origin.y };
                float[] d = { dir.x, dir.y };
                float enter = 0f;
                float exit = float.PositiveInfinity;
                for (int axis = 0; axis < 2 && enter <= exit; axis++)
                {
                    if (Math.Abs(d[axis]) < 1e-9f)
                    {
                        exit = o[axis] < lo[axis] || o[axis] > hi[axis] ? -1f : exit;
                        continue;
                    }
                    float t1 = (lo[axis] - o[axis]) / d[axis];
                    float t2 = (hi[axis] - o[axis]) / d[axis];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter <= exit && enter <= distance)
                {
                    yield return new RaycastHit2D { collider = c, rigidbody = c.attachedRigidbody, distance = enter };
                }
            }
        }

        /// <summary>The state of one step: live bodies and colliders (by index), their bounds and owners.</summary>
        private sealed class World
        {
            private readonly float _dt;
            private readonly List<Rigidbody2D> _bodies;
            private readonly List<Collider2D> _colliders;
            private readonly Rect[] _boxes;
            private readonly Rigidbody2D[] _owner;
            private readonly Dictionary<Collider2D, int> _index = new Dictionary<Collider2D, int>();
            private readonly Dictionary<Rigidbody2D, List<int>> _own = new Dictionary<Rigidbody2D, List<int>>();
            private readonly HashSet<Rigidbody2D> _held = new HashSet<Rigidbody2D>();

            public World(float dt)
            {
                _dt = dt;
                _bodies = GameObject.FindAll<Rigidbody2D>().ToList();
                _colliders = Live().ToList();
                _boxes = new Rect[_colliders.Count];
                _owner = new Rigidbody2D[_colliders.Count];
                foreach (Rigidbody2D b in _bodies)
                {
                    _own[b] = new List<int>();
                    b._stepVelocity = Vector2.zero;
                }
                for (int i = 0; i < _colliders.Count; i++)
                {
                    _index[_colliders[i]] = i;
                    _owner[i] = _colliders[i].attachedRigidbody;
                    if (_owner[i] != null && _own.TryGetValue(_owner[i], out List<int> list))
                    {
                        list.Add(i);
                    }
                    _boxes[i] = _colliders[i].Aabb();
                }
            }

            public void Run()
            {
                List<Joint2D> joints = Joints();
                foreach (Effector2D e in GameObject.FindAll<Effector2D>().Where(e => e.enabled))
                {
                    ApplyEffector(e);
                }
                Rect[] before = (Rect[])_boxes.Clone();
                MoveDriven();
                HoldByJoints(joints);
                for (int i = 0; i < _colliders.Count; i++)
                {
                    _boxes[i] = _colliders[i].Aabb();
                }
                List<List<Rigidbody2D>> groups = FreeGroups(joints);
                Carry(before, groups);
                Integrate(groups);
                _bodies.ForEach(b => b._force = Vector2.zero);
                SendMessages();
            }

            private bool Solid(int i) => !_colliders[i].isTrigger;

            /// <summary>Live joints; one newly created, enabled or reconnected takes the bodies' present offset.</summary>
            private List<Joint2D> Joints()
            {
                List<Joint2D> joints = new List<Joint2D>();
                foreach (Joint2D j in GameObject.FindAll<Joint2D>())
                {
                    Rigidbody2D body = j.Body;
                    Rigidbody2D other = j.connectedBody;
                    // A joint with no connected body is skipped here, so it holds nothing. In
                    // Unity, such a joint ties its body to a fixed point in the world.
                    if (!j.enabled || j._broken || body == null || other == null || body == other || !other.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    if (j._lastStep != _step - 1 || j._capturedWith != other)
                    {
                        // The offset is always taken from where the two bodies stand now, and
                        // autoConfigureConnectedAnchor is never read. In Unity, when that setting
                        // is off, the joint keeps the connected anchor that was set on it.
                        float relative = body.rotation - other.rotation;
                        j._offset = Rotate(body.position - other.position, -other.rotation);
                        j._capturedWith = other;
                        if (j is HingeJoint2D hinge)
                        {
                            if (!j._hasReference)
                            {
                                j._referenceAngle = relative;
                                j._hasReference = true;
                            }
                            hinge._angle = DeltaAngle(j._referenceAngle, relative);
                        }
                        else
                        {
                            j._referenceAngle = relative;
                        }
                    }
                    j._lastStep = _step;
                    joints.Add(j);
                }
                return joints;
            }

            private void ApplyEffector(Effector2D e)
            {
                List<int> region = e.GetComponents<Collider2D>().Where(c => c.usedByEffector && _index.ContainsKey(c)).Select(c => _index[c]).ToList();
                foreach (Rigidbody2D b in region.Count == 0 ? new List<Rigidbody2D>() : _bodies)
                {
                    if (b == _owner[region[0]] || b.bodyType != RigidbodyType2D.Dynamic)
                    {
                        continue;
                    }
                    List<int> inside = _own[b].Where(i => !_colliders[i].usedByEffector
                        && (!e.useColliderMask || (e.colliderMask & (1 << _colliders[i].gameObject.layer)) != 0)
                        && region.Any(r => LayersCollide(_colliders[r], _colliders[i]) && InRegion(r, i))).ToList();
                    if (inside.Count > 0)
                    {
                        b._force += Push(e, region, b, inside);
                        b._asleep = false;
                    }
                }
            }

            /// <summary>A turned box region is tested in its own frame (a wind stream is not its bounds).</summary>
            private bool InRegion(int r, int i)
            {
                Collider2D c = _colliders[r];
                if (c.IsCircle || c is PolygonCollider2D)
                {
                    return Meet(c, _boxes[r], _colliders[i], _boxes[i], ContactGap);
                }
                Vector2 local = Rotate(_boxes[i].center - c.Center, -c.Angle);
                Vector2 half = Vector2.Scale(c.HalfSize, c.Scale2());
                return Math.Abs(local.x) < half.x + _boxes[i].width / 2f && Math.Abs(local.y) < half.y + _boxes[i].height / 2f;
            }

            private Vector2 Push(Effector2D e, List<int> region, Rigidbody2D b, List<int> inside)
            {
                switch (e)
                {
                    case PointEffector2D point:
                        Vector2 away = b.position - _boxes[region[0]].center;
                        float d = Math.Max(away.magnitude * point.distanceScale, 0.1f);
                        float scale = point.forceMode == EffectorForceMode2D.InverseLinear ? 1f / d
                            : point.forceMode == EffectorForceMode2D.InverseSquared ? 1f / (d * d) : 1f;
                        return away.normalized * (point.forceMagnitude * scale);
                    case AreaEffector2D area:
                        return Rotate(Vector2.right, area.forceAngle + area.transform.rotation.eulerAngles.z) * area.forceMagnitude;
                    case BuoyancyEffector2D fluid:
                        // The fluid surface is the highest top edge of the effector's colliders.
                        // Unity's BuoyancyEffector2D places the surface with its own surfaceLevel
                        // setting.
                        float surface = region.Max(r => _boxes[r].yMax);
                        float submerged = inside.Where(i => Solid(i) && _boxes[i].height > 0f)
                            .Sum(i => _colliders[i].Area() * Mathf.Clamp01((surface - _boxes[i].yMin) / _boxes[i].height));
                        if (submerged <= 0f)
                        {
                            return Vector2.zero;
                        }
                        b.linearVelocity /= 1f + _dt;
                        return -gravity * (b.gravityScale * fluid.density * submerged);
                }
                return Vector2.zero;
            }

            /// <summary>MovePosition/MoveRotation are applied; kinematic bodies also move by their velocity.</summary>
            private void MoveDriven()
            {
                foreach (Rigidbody2D b in _bodies)
                {
                    Vector2 from = b.position;
                    if (b._moveRotation is float angle)
                    {
                        b.rotation = angle;
                    }
                    if (b._movePosition is Vector2 to)
                    {
                        b.position = to;
                    }
                    else if (b.bodyType == RigidbodyType2D.Kinematic && b.linearVelocity != Vector2.zero)
                    {
                        b.position = from + b.linearVelocity * _dt;
                    }
                    if (b._movePosition.HasValue || b.bodyType != RigidbodyType2D.Dynamic)
                    {
                        _held.Add(b);
                        b._stepVelocity = (b.position - from) / _dt;
                    }
                    b._movePosition = null;
                    b._moveRotation = null;
                }
            }

            /// <summary>Hinges turn by their motors; from every driven body, joints place the dynamic bodies they link.</summary>
            private void HoldByJoints(List<Joint2D> joints)
            {
                Dictionary<Rigidbody2D, List<Joint2D>> links = new Dictionary<Rigidbody2D, List<Joint2D>>();
                foreach (Joint2D j in joints)
                {
                    foreach (Rigidbody2D b in new[] { j.Body, j.connectedBody })
                    {
                        if (!links.TryGetValue(b, out List<Joint2D> list))
                        {
                            links[b] = list = new List<Joint2D>();
                        }
                        list.Add(j);
                    }
                    if (j is HingeJoint2D hinge)
                    {
                        // The motor turns the hinge on every step, and maxMotorTorque is never
                        // read, so no load can slow it. In Unity the motor acts only when useMotor
                        // is on, and its torque is capped by maxMotorTorque.
                        hinge._angle += hinge.motor.motorSpeed * _dt;
                        // Limits apply here whenever min is below max. Unity applies them only
                        // when useLimits is on.
                        if (hinge.limits.min < hinge.limits.max)
                        {
                            hinge._angle = Mathf.Clamp(hinge._angle, hinge.limits.min, hinge.limits.max);
                        }
                    }
                }
                Queue<Rigidbody2D> queue = new Queue<Rigidbody2D>(_held);
                while (queue.Count > 0)
                {
                    Rigidbody2D leader = queue.Dequeue();
                    if (!links.TryGetValue(leader, out List<Joint2D> list))
                    {
                        continue;
                    }
                    foreach (Joint2D j in list)
                    {
                        Rigidbody2D follower = j.Body == leader ? j.connectedBody : j.Body;
                        if (_held.Contains(follower) || j._broken || !j.enabled)
                        {
                            continue;
                        }
                        if ((gravity * (follower.mass * follower.gravityScale) + follower._force).magnitude > j.breakForce)
                        {
                            Break(j);
                            continue;
                        }
                        Place(j, leader, follower);
                        _held.Add(follower);
                        queue.Enqueue(follower);
                    }
                }
            }

            private static void Break(Joint2D j)
            {
                // No OnJointBreak2D message is sent here. Unity sends it to the joint's object
                // when the joint breaks, before disabling or destroying it.
                if (j.breakAction == JointBreakAction2D.Destroy)
                {
                    j._broken = true;
                    Object.Destroy(j);
                }
                else
                {
                    j.enabled = false;
                }
            }

            private void Place(Joint2D j, Rigidbody2D leader, Rigidbody2D follower)
            {
                Rigidbody2D other = j.connectedBody;
                Vector2 position;
                float rotation;
                if (leader == other)
                {
                    rotation = other.rotation + j._referenceAngle + (j is HingeJoint2D hinge ? hinge._angle : 0f);
                    position = other.position + Rotate(j._offset, other.rotation);
                }
                else
                {
                    rotation = j is HingeJoint2D ? follower.rotation : leader.rotation - j._referenceAngle;
                    position = leader.position - Rotate(j._offset, rotation);
                }
                follower._stepVelocity = (position - follower.position) / _dt;
                follower.linearVelocity = follower._stepVelocity;
                follower.position = position;
                if (Math.Abs(DeltaAngle(follower.rotation, rotation)) > 1e-3f)
                {
                    follower.rotation = rotation;
                }
            }

            /// <summary>The dynamic bodies no driven body holds, joined into sets by the joints between them.</summary>
            private List<List<Rigidbody2D>> FreeGroups(List<Joint2D> joints)
            {
                HashSet<Rigidbody2D> free = new HashSet<Rigidbody2D>(_bodies.Where(b => b.bodyType == RigidbodyType2D.Dynamic && !_held.Contains(b)));
                List<Joint2D> links = joints.Where(j => !j._broken && j.enabled).ToList();
                HashSet<Rigidbody2D> taken = new HashSet<Rigidbody2D>();
                List<List<Rigidbody2D>> groups = new List<List<Rigidbody2D>>();
                foreach (Rigidbody2D start in free)
                {
                    if (!taken.Add(start))
                    {
                        continue;
                    }
                    List<Rigidbody2D> group = new List<Rigidbody2D> { start };
                    for (int i = 0; i < group.Count; i++)
                    {
                        foreach (Joint2D j in links)
                        {
                            Rigidbody2D other = j.Body == group[i] ? j.connectedBody : j.connectedBody == group[i] ? j.Body : null;
                            if (other != null && free.Contains(other) && taken.Add(other))
                            {
                                group.Add(other);
                            }
                        }
                    }
                    groups.Add(group);
                }
                return groups;
            }

            /// <summary>A moved solid collider carries the free bodies overlapping it or resting on it, and those carry theirs.</summary>
            private void Carry(Rect[] before, List<List<Rigidbody2D>> groups)
            {
                // Unity has no carrying step like this one. There, a body resting on a moving
                // collider follows it only through contact and friction, and an overlapped body is
                // pushed out rather than moved along inside it.
                Queue<(int, Rect, Vector2)> queue = new Queue<(int, Rect, Vector2)>();
                foreach (int i in _held.SelectMany(b => _own[b]).Where(Solid))
                {
                    Vector2 delta = _boxes[i].center - before[i].center;
                    if (delta.sqrMagnitude > 1e-12f)
                    {
                        queue.Enqueue((i, before[i], delta));
                    }
                }
                HashSet<List<Rigidbody2D>> carried = new HashSet<List<Rigidbody2D>>();
                while (queue.Count > 0)
                {
                    (int carrier, Rect old, Vector2 delta) = queue.Dequeue();
                    foreach (List<Rigidbody2D> group in groups.Where(g => !carried.Contains(g)))
                    {
                        bool Touches(bool inside) => group.Any(b => _own[b].Any(m => Solid(m) && LayersCollide(_colliders[m], _colliders[carrier])
                            && (inside ? Meet(_colliders[m], _boxes[m], _colliders[carrier], old, -Tolerance) : RestsOn(b, _boxes[m], old))));
                        bool grabbed = Touches(true);
                        if (!grabbed && !Touches(false))
                        {
                            continue;
                        }
                        carried.Add(group);
                        List<(int, Rect)> was = group.SelectMany(b => _own[b]).Where(Solid).Select(i => (i, _boxes[i])).ToList();
                        Vector2 ignored = Vector2.zero;
                        Vector2 moved = Move(group, delta, ref ignored);
                        group.ForEach(b =>
                        {
                            b._asleep = false;
                            b._grabbed |= grabbed;
                            b._stepVelocity = moved / _dt;
                        });
                        if (moved.sqrMagnitude > 1e-12f)
                        {
                            was.ForEach(w => queue.Enqueue((w.Item1, w.Item2, moved)));
                        }
                    }
                }
            }

            private static bool RestsOn(Rigidbody2D body, Rect mine, Rect below)
            {
                float pull = gravity.y * body.gravityScale;
                if (pull == 0f || mine.xMin >= below.xMax - Tolerance || below.xMin >= mine.xMax - Tolerance)
                {
                    return false;
                }
                return Math.Abs(pull < 0f ? mine.yMin - below.yMax : mine.yMax - below.yMin) <= ContactGap;
            }

            /// <summary>
            /// Gravity, forces and damping change the velocity; a jointed set shares its momentum and
            /// moves as one. A set a moving (kinematic, moved or jointed) body carried while overlapping
            /// it stays held inside it (no gravity) until they part: such a body grabs what it overlaps.
            /// </summary>
            private void Integrate(List<List<Rigidbody2D>> groups)
            {
                List<int> holders = _held.Where(b => b.bodyType != RigidbodyType2D.Static).SelectMany(b => _own[b]).Where(Solid).ToList();
                foreach (List<Rigidbody2D> group in groups)
                {
                    if (group.All(b => b._asleep))
                    {
                        continue;
                    }
                    // A grabbed set stays held inside the moving body with zero velocity. Unity's
                    // solver would instead push overlapping solid colliders apart.
                    if (group.Any(b => b._grabbed) && group.Any(b => _own[b].Any(m => Solid(m) && holders.Any(h => LayersCollide(_colliders[h], _colliders[m])
                        && Meet(_colliders[h], _boxes[h], _colliders[m], _boxes[m], -Tolerance)))))
                    {
                        group.ForEach(b => b.linearVelocity = Vector2.zero);
                        continue;
                    }
                    group.ForEach(b => b._grabbed = false);
                    Vector2 momentum = Vector2.zero;
                    float total = 0f;
                    foreach (Rigidbody2D b in group)
                    {
                        float mass = b.mass;
                        Vector2 v = (b.linearVelocity + (gravity * b.gravityScale + b._force / mass) * _dt) / (1f + _dt * b.linearDamping);
                        momentum += v * mass;
                        total += mass;
                    }
                    Vector2 velocity = momentum / total;
                    group.ForEach(b => b._stepVelocity = velocity);
                    Move(group, velocity * _dt, ref velocity, true);
                    group.ForEach(b => b.linearVelocity = velocity);
                }
            }

            /// <summary>
            /// Moves a set of bodies along x, then y, stopping before solid colliders of other bodies
            /// that it did not already overlap (that velocity component becomes zero); two circles
            /// meet along the line between their centres.
            /// </summary>
            private Vector2 Move(List<Rigidbody2D> group, Vector2 delta, ref Vector2 velocity, bool free = false)
            {
                List<int> mine = group.SelectMany(b => _own[b]).Where(Solid).ToList();
                Rect reach = mine.Count == 0 ? default : mine.Select(i => _boxes[i]).Aggregate(Union);
                reach = new Rect(reach.x - Math.Abs(delta.x), reach.y - Math.Abs(delta.y), reach.width + 2f * Math.Abs(delta.x), reach.height + 2f * Math.Abs(delta.y));
                List<int> others = new List<int>();
                for (int i = 0; i < _boxes.Length && mine.Count > 0; i++)
                {
                    if (BoxesMeet(reach, _boxes[i], ContactGap) && Solid(i) && !(_owner[i] is Rigidbody2D b && group.Contains(b)))
                    {
                        others.Add(i);
                    }
                }
                Vector2 moved = Sweep(group, mine, others, delta, ref velocity);
                foreach (int m in mine.Where(i => _colliders[i].IsCircle))
                {
                    foreach (int o in others.Where(i => _colliders[i].IsCircle && LayersCollide(_colliders[m], _colliders[i])))
                    {
                        Vector2 apart = _boxes[m].center - _boxes[o].center;
                        float touch = (_boxes[m].width + _boxes[o].width) / 2f;
                        if (apart.magnitude >= touch - Tolerance || apart.magnitude < 1e-6f || (apart - moved).magnitude < touch - Tolerance)
                        {
                            continue;
                        }
                        Vector2 normal = apart.normalized;
                        Vector2 unused = velocity;
                        moved += Sweep(group, mine, others, normal * (touch - apart.magnitude), ref unused);
                        float into = Vector2.Dot(velocity, normal);
                        if (into < 0f)
                        {
                            velocity -= normal * into;
                        }
                    }
                }
                // A falling circle resting on a box's corner, its centre past the edge, rolls off that edge.
                float down = Math.Sign(gravity.y * group[0].gravityScale);
                foreach (int m in free && down != 0f ? mine.Where(i => _colliders[i].IsCircle) : new List<int>())
                {
                    foreach (int o in others.Where(i => !_colliders[i].IsCircle && LayersCollide(_colliders[m], _colliders[i])))
                    {
                        Rect a = _boxes[m];
                        Rect b = _boxes[o];
                        float gap = down < 0f ? a.yMin - b.yMax : b.yMin - a.yMax;
                        if (Math.Abs(gap) > ContactGap || a.xMin >= b.xMax || b.xMin >= a.xMax || (a.center.x >= b.xMin && a.center.x <= b.xMax))
                        {
                            continue;
                        }
                        Vector2 unused = velocity;
                        moved += Sweep(group, mine, others, new Vector2(a.center.x > b.xMax ? b.xMax - a.xMin : b.xMin - a.xMax, 0f), ref unused);
                    }
                }
                return moved;
            }

            /// <summary>Moves along x, then y, up to the first solid collider not already overlapped.</summary>
            private Vector2 Sweep(List<Rigidbody2D> group, List<int> mine, List<int> others, Vector2 delta, ref Vector2 velocity)
            {
                Vector2 moved = Vector2.zero;
                for (int axis = 0; axis < 2; axis++)
                {
                    float want = axis == 0 ? delta.x : delta.y;
                    float allowed = want;
                    foreach (int m in want == 0f ? new List<int>() : mine)
                    {
                        Rect a = _boxes[m];
                        foreach (int o in others)
                        {
                            Rect b = _boxes[o];
                            if ((_colliders[m].IsCircle && _colliders[o].IsCircle) || !LayersCollide(_colliders[m], _colliders[o]) || BoxesMeet(a, b, -Tolerance))
                            {
                                continue;
                            }
                            float side = axis == 0 ? Math.Min(a.yMax, b.yMax) - Math.Max(a.yMin, b.yMin) : Math.Min(a.xMax, b.xMax) - Math.Max(a.xMin, b.xMin);
                            float gap = want > 0f ? (axis == 0 ? b.xMin - a.xMax : b.yMin - a.yMax) : (axis == 0 ? b.xMax - a.xMin : b.yMax - a.yMin);
                            if (side > Tolerance && want > 0f && gap >= -Tolerance && gap < allowed)
                            {
                                allowed = Math.Max(gap, 0f);
                            }
                            else if (side > Tolerance && want < 0f && gap <= Tolerance && gap > allowed)
                            {
                                allowed = Math.Min(gap, 0f);
                            }
                        }
                    }
                    Vector2 step = axis == 0 ? new Vector2(allowed, 0f) : new Vector2(0f, allowed);
                    Translate(group, step);
                    moved += step;
                    if (allowed != want)
                    {
                        velocity = axis == 0 ? new Vector2(0f, velocity.y) : new Vector2(velocity.x, 0f);
                    }
                }
                return moved;
            }

            private void Translate(List<Rigidbody2D> group, Vector2 step)
            {
                if (step == Vector2.zero)
                {
                    return;
                }
                foreach (Rigidbody2D b in group)
                {
                    b.position += step;
                    foreach (int i in _own[b])
                    {
                        _boxes[i] = new Rect(_boxes[i].x + step.x, _boxes[i].y + step.y, _boxes[i].width, _boxes[i].height);
                    }
                }
            }

            private static Rect Union(Rect a, Rect b)
            {
                float x = Math.Min(a.xMin, b.xMin);
                float y = Math.Min(a.yMin, b.yMin);
                return new Rect(x, y, Math.Max(a.xMax, b.xMax) - x, Math.Max(a.yMax, b.yMax) - y);
            }

            /// <summary>Enter/Stay/Exit of touching pairs (found by a sweep along x), sent to both colliders' objects and their bodies' objects.</summary>
            private void SendMessages()
            {
                Dictionary<(Collider2D, Collider2D), bool> now = new Dictionary<(Collider2D, Collider2D), bool>();
                int[] order = Enumerable.Range(0, _boxes.Length).OrderBy(i => _boxes[i].xMin).ToArray();
                for (int p = 0; p < order.Length; p++)
                {
                    int i = order[p];
                    for (int q = p + 1; q < order.Length && _boxes[order[q]].xMin <= _boxes[i].xMax + ContactGap; q++)
                    {
                        int k = order[q];
                        Collider2D a = _colliders[i];
                        Collider2D b = _colliders[k];
                        bool trigger = a.isTrigger || b.isTrigger;
                        if (_owner[i] == _owner[k] || !LayersCollide(a, b) || (!trigger && !IsDynamic(_owner[i]) && !IsDynamic(_owner[k]))
                            || !Meet(a, _boxes[i], b, _boxes[k], ContactGap))
                        {
                            continue;
                        }
                        now[a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a)] = trigger;
                    }
                }
                Dictionary<(Collider2D, Collider2D), bool> previous = _contacts;
                _contacts = now;
                foreach (KeyValuePair<(Collider2D, Collider2D), bool> pair in now)
                {
                    Notify(pair.Key, pair.Value, previous.ContainsKey(pair.Key) ? "Stay" : "Enter");
                }
                foreach (KeyValuePair<(Collider2D, Collider2D), bool> pair in previous.Where(p => !now.ContainsKey(p.Key)))
                {
                    Notify(pair.Key, pair.Value, "Exit");
                }
            }

            private static bool IsDynamic(Rigidbody2D b) => b != null && b.bodyType == RigidbodyType2D.Dynamic;

            private void Notify((Collider2D, Collider2D) pair, bool trigger, string phase)
            {
                Send(pair.Item1, pair.Item2, trigger, phase);
                Send(pair.Item2, pair.Item1, trigger, phase);
            }

            private void Send(Collider2D self, Collider2D other, bool trigger, string phase)
            {
                if (self == null || (phase != "Exit" && !self.gameObject.activeInHierarchy))
                {
                    return;
                }
                object argument = other;
                if (!trigger)
                {
                    // Each touching pair gets one contact with only its point set: the centre of
                    // the overlap of the two bounds, or for two circles the point on the first
                    // circle facing the second. Unity reports the solver's contact points, each
                    // with its normal, separation and impulses.
                    ContactPoint2D[] contacts = phase == "Exit" || other == null ? new ContactPoint2D[0]
                        : new[] { new ContactPoint2D { point = ContactPoint(_boxes[_index[self]], _boxes[_index[other]], self.IsCircle && other.IsCircle) } };
                    argument = new Collision2D(other, Velocity(self) - Velocity(other), contacts);
                }
                string method = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
                self.gameObject.SendMessage(method, argument);
                Rigidbody2D body = self.attachedRigidbody;
                if (body != null && body.gameObject != self.gameObject)
                {
                    body.gameObject.SendMessage(method, argument);
                }
            }

            private Vector2 Velocity(Collider2D c) => _index.TryGetValue(c, out int i) && _owner[i] != null ? _owner[i]._stepVelocity : Vector2.zero;

            private static Vector2 ContactPoint(Rect a, Rect b, bool circles)
            {
                if (circles)
                {
                    return a.center + (b.center - a.center).normalized * (a.width / 2f);
                }
                return new Vector2((Math.Max(a.xMin, b.xMin) + Math.Min(a.xMax, b.xMax)) / 2f, (Math.Max(a.yMin, b.yMin) + Math.Min(a.yMax, b.yMax)) / 2f);
            }
        }
    }
}
