// Stand-in for the engine's 2D colliders, contact types and LayerMask (UnityEngine): world bounds from the transform, contact queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct ContactFilter2D
    {
        public LayerMask layerMask;
        public bool useLayerMask;

        /// <summary>Triggers are filtered out (useTriggers is off), and the layer mask when used.</summary>
        internal bool Accepts(Collider2D c) => !c.isTrigger && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
    }

    public class Collision2D
    {
        internal Collision2D(Collider2D collider, Vector2 relativeVelocity, ContactPoint2D[] contacts)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            this.contacts = contacts;
        }

        /// <summary>The other collider.</summary>
        public Collider2D collider { get; }
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Vector2 relativeVelocity { get; }
        public ContactPoint2D[] contacts { get; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Rigidbody2D rigidbody;
        public float distance;
    }

    /// <summary>
    /// A collider's shape is its axis-aligned world bounds (a circle stays a circle against other
    /// circles); offsets turn with the transform's z rotation. A blank collider is a point.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public bool usedByEffector;
        public float density = 1f;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        public Bounds bounds
        {
            get
            {
                Rect r = Aabb();
                return new Bounds(new Vector3(r.center.x, r.center.y, transform.position.z), new Vector3(r.width, r.height, 0f));
            }
        }

        public bool IsTouching(Collider2D collider) => Physics2D.Touching(this, collider);

        public bool IsTouchingLayers(int layerMask = Physics2D.AllLayers)
        {
            return Physics2D.Live().Any(c => (layerMask & (1 << c.gameObject.layer)) != 0 && Physics2D.Touching(this, c));
        }

        public int GetContacts(List<Collider2D> colliders)
        {
            colliders.Clear();
            colliders.AddRange(Physics2D.Live().Where(c => Physics2D.Touching(this, c)));
            return colliders.Count;
        }

        public int Overlap(ContactFilter2D contactFilter, Collider2D[] results)
        {
            if (!Physics2D.IsLive(this))
            {
                return 0;
            }
            Rect mine = Aabb();
            IEnumerable<Collider2D> found = Physics2D.Live().Where(c => c != this && contactFilter.Accepts(c) && Physics2D.Meet(this, mine, c, c.Aabb(), 0f));
            return Physics2D.Fill(found, results);
        }

        /// <summary>Half size before rotation and scale; circles answer through Circle.</summary>
        internal virtual Vector2 HalfSize => Vector2.zero;

        internal virtual float Area() => 4f * HalfSize.x * HalfSize.y * Scale2().x * Scale2().y;

        internal Vector2 Scale2()
        {
            Vector3 s = transform.lossyScale;
            return new Vector2(Math.Abs(s.x), Math.Abs(s.y));
        }

        internal Vector2 Center => (Vector2)transform.position + Physics2D.Rotate(Vector2.Scale(offset, (Vector2)transform.lossyScale), Angle);

        internal float Angle => transform.rotation.eulerAngles.z;

        internal virtual bool IsCircle => false;

        /// <summary>World axis-aligned bounds of the rotated shape.</summary>
        internal virtual Rect Aabb()
        {
            Vector2 h = Vector2.Scale(HalfSize, Scale2());
            float a = Angle * Mathf.Deg2Rad;
            float cos = Math.Abs(MathF.Cos(a));
            float sin = Math.Abs(MathF.Sin(a));
            Vector2 e = new Vector2(cos * h.x + sin * h.y, sin * h.x + cos * h.y);
            Vector2 c = Center;
            return new Rect(c.x - e.x, c.y - e.y, 2f * e.x, 2f * e.y);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Vector2 HalfSize => size / 2f;
    }

    /// <summary>
    /// Collides as the bounds of its rotated box here; Unity rounds the ends, so a corner that a
    /// capsule clears in Unity still touches here.
    /// </summary>
    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(0.5f, 1f);

        internal override Vector2 HalfSize => size / 2f;

        internal override float Area()
        {
            Vector2 s = Vector2.Scale(size, Scale2());
            float r = Math.Min(s.x, s.y) / 2f;
            return s.x * s.y - (4f - Mathf.PI) * r * r;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius => radius * Math.Max(Scale2().x, Scale2().y);

        internal override bool IsCircle => true;

        internal override float Area() => Mathf.PI * WorldRadius * WorldRadius;

        internal override Rect Aabb()
        {
            float r = WorldRadius;
            Vector2 c = Center;
            return new Rect(c.x - r, c.y - r, 2f * r, 2f * r);
        }
    }

    /// <summary>Its shape is the bounds of its paths (a unit square without paths).</summary>
    public class PolygonCollider2D : Collider2D
    {
        private List<Vector2[]> _paths = new List<Vector2[]>();

        public int pathCount
        {
            get => _paths.Count;
            set
            {
                while (_paths.Count < value)
                {
                    _paths.Add(new Vector2[0]);
                }
                _paths.RemoveRange(value, _paths.Count - value);
            }
        }

        public void SetPath(int index, List<Vector2> points) => _paths[index] = points.ToArray();

        private IEnumerable<Vector2> Points => _paths.SelectMany(p => p);

        internal override Vector2 HalfSize => Vector2.one / 2f;

        internal override float Area()
        {
            if (!Points.Any())
            {
                return base.Area();
            }
            Vector2 s = Scale2();
            float sum = 0f;
            foreach (Vector2[] path in _paths)
            {
                for (int i = 0; i < path.Length; i++)
                {
                    Vector2 p = path[i];
                    Vector2 q = path[(i + 1) % path.Length];
                    sum += p.x * q.y - q.x * p.y;
                }
            }
            return Math.Abs(sum) / 2f * s.x * s.y;
        }

        /// <summary>
        /// Collides as one box around every path point, concave parts included; Unity collides the
        /// outline of the paths.
        /// </summary>
        internal override Rect Aabb()
        {
            if (!Points.Any())
            {
                return base.Aabb();
            }
            Vector2 pos = transform.position;
            Vector2 scale = transform.lossyScale;
            float angle = Angle;
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            foreach (Vector2 p in Points)
            {
                Vector2 w = pos + Physics2D.Rotate(Vector2.Scale(p + offset, scale), angle);
                xMin = Math.Min(xMin, w.x);
                yMin = Math.Min(yMin, w.y);
                xMax = Math.Max(xMax, w.x);
                yMax = Math.Max(yMax, w.y);
            }
            return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }
    }
}
