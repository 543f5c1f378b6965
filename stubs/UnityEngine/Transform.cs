// Stand-in for the engine's Transform and RectTransform (UnityEngine): hierarchy, local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> _children = new List<Transform>();
        private Transform _parent;
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        internal virtual void MoveStateTo(Transform other)
        {
            other._parent = _parent;
            other._localPosition = _localPosition;
            other._localRotation = _localRotation;
            other._localScale = _localScale;
            other._children.AddRange(_children);
            foreach (Transform child in _children)
            {
                child._parent = other;
            }
            if (_parent != null)
            {
                _parent._children[_parent._children.IndexOf(this)] = other;
            }
        }

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        /// <summary>
        /// Enumerates a copy taken at the start, so reparenting children inside the loop skips
        /// none; Unity's enumerator walks the live children by index.
        /// </summary>
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent)
            {
                return;
            }
            for (Transform t = parent; t != null; t = t._parent)
            {
                if (t == this)
                {
                    return;
                }
            }
            Vector3 position = this.position;
            Quaternion rotation = this.rotation;
            Vector3 scale = lossyScale;
            if (_parent != null)
            {
                _parent._children.Remove(this);
            }
            else
            {
                Lifecycle.UnregisterRoot(gameObject);
            }
            _parent = parent;
            if (parent != null)
            {
                parent._children.Add(this);
            }
            else
            {
                Lifecycle.RegisterRoot(gameObject);
            }
            if (worldPositionStays)
            {
                this.position = position;
                this.rotation = rotation;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                _localScale = new Vector3(Div(scale.x, parentScale.x), Div(scale.y, parentScale.y), Div(scale.z, parentScale.z));
            }
            Lifecycle.Refresh(gameObject);
        }

        private static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public Vector3 localPosition
        {
            get => _localPosition;
            set => _localPosition = value;
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set => _localRotation = value;
        }

        public Vector3 localScale
        {
            get => _localScale;
            set => _localScale = value;
        }

        public Vector3 localEulerAngles
        {
            get => _localRotation.eulerAngles;
            set => _localRotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = _parent == null ? Vector3.one : _parent.lossyScale;
                return Vector3.Scale(s, _localScale);
            }
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 local) => position + rotation * Vector3.Scale(lossyScale, local);

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (world - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            _localRotation = _localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }
    }

    public sealed class RectTransform : Transform
    {
        private Vector2 _sizeDelta = new Vector2(100, 100);

        internal RectTransform()
        {
        }

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta
        {
            get => _sizeDelta;
            set => _sizeDelta = value;
        }

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public enum Axis
        {
            Horizontal,
            Vertical,
        }

        /// <summary>Sets the size along one axis; with the anchors taken as together, that is the axis's part of sizeDelta.</summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            _sizeDelta = axis == Axis.Horizontal ? new Vector2(size, _sizeDelta.y) : new Vector2(_sizeDelta.x, size);
        }

        /// <summary>The local rectangle around the pivot (anchors taken as together, so its size is sizeDelta).</summary>
        public Rect rect => new Rect(-pivot.x * _sizeDelta.x, -pivot.y * _sizeDelta.y, _sizeDelta.x, _sizeDelta.y);

        internal override void MoveStateTo(Transform other)
        {
            base.MoveStateTo(other);
            if (other is RectTransform r)
            {
                r._sizeDelta = _sizeDelta;
                r.pivot = pivot;
            }
        }
    }
}
