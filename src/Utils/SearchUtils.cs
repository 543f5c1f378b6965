/*
 * Transform extensions for finding components. One gathers T components from a transform and its
 * descendants, but stops descending at any child that carries a U component. The others find the
 * nearest component up the parent chain, with an option to include inactive objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    public static class SearchUtils
    {
        /// <summary>
        /// The root's own components are always added, even if the root has a U component, because
        /// the barrier test applies only to children. Children are visited depth-first by index,
        /// whatever their active state.
        /// </summary>
        public static List<T> GetComponentsInChildrenWithBarrier<T, U>(this Transform transform)
        {
            List<T> result = new List<T>();
            result.AddRange(transform.GetComponents<T>());
            for (int ii = transform.childCount, i = 0; i < ii; i++)
            {
                Internal_GetComponentsInChildrenWithBarrier<T, U>(transform.GetChild(i), result);
            }

            return result;
        }

        private static void Internal_GetComponentsInChildrenWithBarrier<T, U>(this Transform transform,
            List<T> result)
        {
            // A child that holds U is left out together with its whole subtree.
            if (transform.GetComponent(typeof(U)) != null)
            {
                return;
            }

            result.AddRange(transform.GetComponents<T>());
            for (int ii = transform.childCount, i = 0; i < ii; i++)
            {
                Internal_GetComponentsInChildrenWithBarrier<T, U>(transform.GetChild(i), result);
            }
        }

        public static T GetComponentInParent<T>(this Transform transform, bool includeInactive)
            where T : Component
        {
            // With includeInactive false, this defers to Unity's own lookup. Otherwise it checks
            // this transform first and then each parent in turn, returning the first match, or
            // null once the root is passed.
            if (!includeInactive)
            {
                return transform.GetComponentInParent<T>();
            }

            T component = null;
            for (; transform != null && component == null; transform = transform.parent)
            {
                component = transform.GetComponent<T>();
            }

            return component;
        }

        /// <summary>
        /// The same walk as the generic version, for a type that is known only at runtime.
        /// </summary>
        public static Component GetComponentInParent(this Transform transform, System.Type type, bool includeInactive)
        {
            if (!includeInactive)
            {
                return transform.GetComponentInParent(type);
            }

            Component component = null;
            for (; transform != null && component == null; transform = transform.parent)
            {
                component = transform.GetComponent(type);
            }

            return component;
        }
    }
}
