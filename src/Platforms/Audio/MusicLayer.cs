/*
 * Serializable music layer: an audio clip, the mixer group it plays through, and its volume.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace Platforms.Audio
{
    [Serializable]
    public struct MusicLayer
    {
        public AudioClip Clip;
        public AudioMixerGroup Group;
        public float Volume;
    }
}
