// Stand-in for the engine's video playback (UnityEngine.Video): a clip plays for its length of real (unscaled) time, as a paused game still shows its videos, then raises loopPointReached.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        /// <summary>Length in seconds (blank clips: 0 unless the asset gives one).</summary>
        public double length;
        public double frameRate = 30;

        public ulong frameCount => (ulong)Math.Round(length * frameRate);
    }

    public sealed class VideoPlayer : Behaviour
    {
        private static readonly List<VideoPlayer> _active = new List<VideoPlayer>();
        private int _prepareFrame = -1;
        private bool _playing;
        private double _playTime;
        private bool _ended;

        public event Action<VideoPlayer> loopPointReached;

        public VideoClip clip { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool isPrepared => _prepareFrame >= 0 && Time.frameCount > _prepareFrame;
        public ulong frameCount => clip == null ? 0 : clip.frameCount;

        /// <summary>The frame shown: -1 before playback, then by elapsed game time, holding the last frame at the end.</summary>
        public long frame
        {
            get
            {
                if (clip == null || (!_playing && !_ended))
                {
                    return -1;
                }
                long shown = (long)Math.Floor(_playTime * clip.frameRate);
                return Math.Min(shown, (long)frameCount - 1);
            }
        }

        /// <summary>Prepared from the next frame on.</summary>
        public void Prepare()
        {
            if (_prepareFrame < 0)
            {
                _prepareFrame = Time.frameCount;
                Track();
            }
        }

        public void Play()
        {
            Prepare();
            _playing = true;
            _ended = false;
        }

        public void Stop()
        {
            _playing = false;
            _ended = false;
            _playTime = 0;
            _prepareFrame = -1;
            _active.Remove(this);
        }

        private void Track()
        {
            if (!_active.Contains(this))
            {
                _active.Add(this);
            }
        }

        /// <summary>Called by the loop once a frame.</summary>
        internal static void TickAll()
        {
            foreach (VideoPlayer player in _active.ToArray())
            {
                player.Tick();
            }
        }

        private void Tick()
        {
            if (_destroyed || clip == null)
            {
                return;
            }
            if (!_playing || !isPrepared)
            {
                return;
            }
            _playTime += Time.unscaledDeltaTime;
            if (_playTime >= clip.length)
            {
                _playing = false;
                _ended = true;
                _playTime = clip.length;
                _active.Remove(this);
                loopPointReached?.Invoke(this);
            }
        }
    }
}
