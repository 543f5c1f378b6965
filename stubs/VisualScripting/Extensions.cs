// Stand-in for the visual-scripting package's object extensions (Unity.VisualScripting): AddComponent and IsDestroyed.
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        /// <summary>
        /// Adds the component to the GameObject, or to the GameObject of the given component.
        /// </summary>
        public static T AddComponent<T>(this Object uo) where T : Component
        {
            return uo is GameObject go ? go.AddComponent<T>() : ((Component)uo).gameObject.AddComponent<T>();
        }
    }

    public static class UnityObjectUtility
    {
        /// <summary>
        /// True for a reference to an object that was destroyed (it compares equal to null but is not null).
        /// </summary>
        public static bool IsDestroyed(this Object target)
        {
            return !ReferenceEquals(target, null) && target == null;
        }
    }
}
