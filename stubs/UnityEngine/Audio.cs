// Stand-in for the engine's audio (UnityEngine, UnityEngine.Audio): clips, sources and mixers as state; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        /// <summary>Length in seconds (blank clips: 0 unless the asset gives one).</summary>
        public float length;
    }

    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom,
    }

    /// <summary>Plays its clip over unscaled time; isPlaying turns false after the clip's length unless it loops.</summary>
    public sealed class AudioSource : Behaviour
    {
        private bool _playing;
        private double _startTime;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        private double Elapsed => (Time.realtimeSinceStartupAsDouble - _startTime) * Mathf.Abs(pitch);
        private float Length => clip == null ? 0f : clip.length;

        public bool isPlaying => _playing && clip != null && (loop || Elapsed < Length);

        /// <summary>Playback position in seconds.</summary>
        public float time
        {
            get
            {
                if (!isPlaying || Length <= 0)
                {
                    return 0f;
                }
                return (float)(Elapsed % Length);
            }
            set => _startTime = Time.realtimeSinceStartupAsDouble - value / Mathf.Max(0.0001f, Mathf.Abs(pitch));
        }

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            _playing = true;
            _startTime = Time.realtimeSinceStartupAsDouble + delay;
        }

        public void Stop() => _playing = false;
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixerGroup : Object
    {
    }

    /// <summary>Keeps the exposed parameters set on it.</summary>
    public sealed class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }
}
