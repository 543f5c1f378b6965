using System.Collections.Generic;
using Random = System.Random;

namespace Utils
{
    /// <summary>
    /// Random helpers for arrays and lists, called as static methods.
    /// </summary>
    public static class ArrayUtils
    {
        public static void Shuffle<T>(IList<T> list, Random rnd)
        {
            list.Shuffle(rnd);
        }

        public static T RandomItem<T>(IList<T> list, Random rnd)
        {
            return list[rnd.Next(list.Count)];
        }
    }
}
