/*
 * Describes how one sound effect is played: which clip or clip set, the mixer group, the priority,
 * volume and pitch ranges, and 2D or 3D distance settings, stored as a ScriptableObject asset.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Platforms.Audio
{
    public class SoundEffectSetting : ScriptableObject
    {
        public AudioClip Clip;
        public bool RandomClip;
        public AudioClip[] Clips;

        [Space] public AudioMixerGroup Group;
        

        [Range(0, 255)] public byte Priority = 128;
        public Range Volume = new Range {Max = 1f, Min = 1f};
        public Range Pitch = new Range {Max = 1f, Min = 1f};
        public bool UseTimescaleAsPitch;
        public bool Is2DSound = true;
        public AudioRolloffMode VolumeRolloff;
        public float MinDistance;
        public float MaxDistance;
        public AnimationCurve CustomRolloff;

        /// <summary>
        /// False only when the sound is 3D and VolumeRolloff is Custom; any 2D sound gives true.
        /// </summary>
        private bool HideCustomRolloff =>
            Is2DSound || VolumeRolloff != AudioRolloffMode.Custom;
    }
}
