// Stand-in for the engine's GameObject (UnityEngine): components, activity, layer, tag, queries and the stand-in's SendMessage/FindAll.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool _dontDestroyOnLoad;

        /// <summary>Set on a prefab template root: the object is an asset, never active in the scene.</summary>
        internal bool _isTemplate;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            Lifecycle.RegisterRoot(this);
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any integer is stored here, while the engine accepts only layers 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag, while the engine throws a UnityException when the tag
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed || !_activeSelf)
                {
                    return false;
                }
                Transform parent = _transform.parent;
                return parent == null ? !_isTemplate : parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf != value)
            {
                _activeSelf = value;
                Lifecycle.Refresh(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform))
            {
                return _transform;
            }
            if (type == typeof(RectTransform))
            {
                return EnsureRectTransform();
            }
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
            {
                Type required = require.m_Type0;
                if (required != null && GetComponent(required) == null && !required.IsAbstract)
                {
                    AddComponent(required);
                }
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = this;
            _components.Add(component);
            SerializationDefaults.Apply(component);
            Lifecycle.Register(component);
            Lifecycle.Refresh(component);
            return component;
        }

        internal RectTransform EnsureRectTransform()
        {
            if (_transform is RectTransform rect)
            {
                return rect;
            }
            rect = new RectTransform();
            rect._gameObject = this;
            _transform.MoveStateTo(rect);
            _components[_components.IndexOf(_transform)] = rect;
            _transform = rect;
            return rect;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T t && !c._destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type) => _components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._destroyed);

        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go._transform._children.ToArray())
            {
                CollectInChildren(child.gameObject, includeInactive, result);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    Component c = t.gameObject.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            for (Transform t = _transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    result.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return result.ToArray();
        }

        /// <summary>Calls methodName (any visibility, 0 or 1 parameter) on every MonoBehaviour here; exceptions are logged.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                MethodInfo method = Lifecycle.FindMethod(behaviour.GetType(), methodName, 1) ?? Lifecycle.FindMethod(behaviour.GetType(), methodName, 0);
                // A behaviour without the method is skipped silently, and an object with no
                // receiver at all gives no message. The engine's default,
                // SendMessageOptions.RequireReceiver, logs an error when no component has the
                // method.
                if (method == null)
                {
                    continue;
                }
                try
                {
                    method.Invoke(behaviour, method.GetParameters().Length == 1 ? new[] { value } : null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        /// <summary>Stand-in helper: every live component of type T on an object active in the scene.</summary>
        public static IEnumerable<T> FindAll<T>() where T : Object
        {
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T self)
                {
                    yield return self;
                }
                foreach (Component c in go._components.ToArray())
                {
                    if (c is T t && !c._destroyed)
                    {
                        yield return t;
                    }
                }
            }
        }
    }
}
