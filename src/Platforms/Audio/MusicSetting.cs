/*
 * One music track made of layers that MusicPlayer plays together, one AudioSource each.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Platforms.Audio
{
    public class MusicSetting : ScriptableObject
    {
        public List<MusicLayer> Layers;
    }
}
