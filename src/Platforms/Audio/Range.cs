using System;

namespace Platforms.Audio
{
    /// <summary>
    /// A float range for sound settings; equal Min and Max give a fixed value.
    /// </summary>
    [Serializable]
    public class Range
    {
        public float Min;
        public float Max;

        public float Random()
        {
            return UnityEngine.Random.Range(Min, Max);
        }
    }
}
