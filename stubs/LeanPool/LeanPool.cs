// Stand-in for the object-pooling plug-in (Lean.Pool): spawns reuse despawned clones of the same prefab.
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Pool
{
    public static class LeanPool
    {
        private static readonly Dictionary<GameObject, GameObject> _prefabOfClone = new Dictionary<GameObject, GameObject>();
        private static readonly Dictionary<GameObject, Stack<GameObject>> _despawned = new Dictionary<GameObject, Stack<GameObject>>();
        private static GameObject _poolRoot;

        /// <summary>A clone at the parent's origin (local position zero, no rotation).</summary>
        public static T Spawn<T>(T prefab, Transform parent) where T : Component
        {
            T clone = Spawn(prefab, Vector3.zero, Quaternion.identity, parent);
            clone.transform.localPosition = Vector3.zero;
            clone.transform.localRotation = Quaternion.identity;
            return clone;
        }

        /// <summary>A clone at a world position and rotation under parent: a despawned one of this prefab if any, else a new instance.</summary>
        public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent) where T : Component
        {
            GameObject original = prefab.gameObject;
            if (_despawned.TryGetValue(original, out Stack<GameObject> free))
            {
                while (free.Count > 0)
                {
                    GameObject clone = free.Pop();
                    if (clone != null)
                    {
                        clone.transform.SetParent(parent, false);
                        clone.transform.position = position;
                        clone.transform.rotation = rotation;
                        clone.SetActive(true);
                        return clone.GetComponent<T>();
                    }
                }
            }
            T created = Object.Instantiate(prefab, position, rotation, parent);
            _prefabOfClone[created.gameObject] = original;
            return created;
        }

        /// <summary>Deactivates a spawned clone and keeps it (under the pool's object) for the next Spawn of its prefab.</summary>
        public static void Despawn(GameObject clone)
        {
            if (clone == null)
            {
                return;
            }
            if (!_prefabOfClone.TryGetValue(clone, out GameObject prefab))
            {
                Debug.LogWarning("Attempting to despawn " + clone.name + ", but it was not spawned by LeanPool; destroying it.");
                Object.Destroy(clone);
                return;
            }
            if (_poolRoot == null)
            {
                _poolRoot = new GameObject("LeanPool");
            }
            clone.SetActive(false);
            clone.transform.SetParent(_poolRoot.transform, false);
            if (!_despawned.TryGetValue(prefab, out Stack<GameObject> free))
            {
                _despawned[prefab] = free = new Stack<GameObject>();
            }
            if (!free.Contains(clone))
            {
                free.Push(clone);
            }
        }
    }
}
