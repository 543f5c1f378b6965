// Stand-in for the inspector plug-in's serialized base classes and LINQ helper (Sirenix.OdinInspector, Sirenix.Utilities).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// A MonoBehaviour whose [OdinSerialize] fields are serialized too.
    /// </summary>
    public class SerializedMonoBehaviour : MonoBehaviour
    {
    }

    /// <summary>
    /// A ScriptableObject whose [OdinSerialize] fields are serialized too.
    /// </summary>
    public class SerializedScriptableObject : ScriptableObject
    {
    }
}

namespace Sirenix.Utilities
{
    public static class LinqExtensions
    {
        /// <summary>
        /// Runs the action on each element and returns the sequence.
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }

            return source;
        }
    }
}
