/*
 * Plays sound effects, each on its own new AudioSource. CreateSource picks the clip, clones the
 * configured prefab or makes a bare source, and copies the setting's volume, pitch, mixer group
 * and 3D values onto it. PlaySoundEffect starts the source and schedules its destruction.
 * StartSoundLoop instead returns the looping source, and the caller must later hand it to
 * StopSoundLoop.
 */
using Platforms;
using Platforms.Audio;
using UnityEngine;

namespace Gameplay
{
    /// <summary>
    /// Plays sound effects on their own AudioSource, cloned from Configuration.SoundEffectPrefab
    /// and routed to the setting's mixer group, as MusicPlayer does for music. One-shots remove
    /// themselves when the clip ends; loops live until StopSoundLoop.
    /// </summary>
    public static class AudioSystem
    {
        public static void PlaySoundEffect(SoundEffectSetting sound, Vector3 position = default, float delay = 0f)
        {
            AudioSource source = CreateSource(sound, position, false);
            if (source == null)
            {
                return;
            }

            if (delay > 0)
            {
                source.PlayDelayed(delay);
            }
            else
            {
                source.Play();
            }

            // Lifetime is delay plus clip length divided by the pitch's size, because a source at
            // pitch p plays a clip in length/p seconds. For example, a 2 s clip at pitch 0.5 with
            // delay 1 is destroyed after 1 + 4 = 5 s. The 0.01 floor keeps a zero pitch from
            // dividing by zero (2 s at pitch 0 gives 200 s), and Abs handles negative pitch.
            Object.Destroy(source.gameObject, delay + source.clip.length / Mathf.Max(0.01f, Mathf.Abs(source.pitch)));
        }

        /// <summary>
        /// Null when the setting has no clip; StopSoundLoop accepts that null.
        /// </summary>
        public static AudioSource StartSoundLoop(SoundEffectSetting sound, Vector3 position = default)
        {
            AudioSource source = CreateSource(sound, position, true);
            if (source != null)
            {
                source.Play();
            }

            return source;
        }

        public static void StopSoundLoop(AudioSource loop)
        {
            // Under Unity's equality a destroyed source also compares equal to null, so stopping
            // the same loop twice does nothing.
            if (loop != null)
            {
                loop.Stop();
                Object.Destroy(loop.gameObject);
            }
        }

        private static AudioSource CreateSource(SoundEffectSetting sound, Vector3 position, bool loop)
        {
            if (sound == null)
            {
                return null;
            }

            // A random clip is used only when RandomClip is set and Clips has entries; otherwise
            // the single Clip is used. The int Random.Range excludes its maximum, so any index
            // from 0 to Length-1 can come up.
            AudioClip clip = sound.RandomClip && sound.Clips != null && sound.Clips.Length > 0
                ? sound.Clips[Random.Range(0, sound.Clips.Length)]
                : sound.Clip;
            // With no clip, nothing is created and callers get null.
            if (clip == null)
            {
                return null;
            }

            AudioSource prefab = Runtime.Configuration != null ? Runtime.Configuration.SoundEffectPrefab : null;
            // Without a configuration or prefab, a plain AudioSource is used; every value below is
            // set on it either way.
            AudioSource source = prefab != null ? Object.Instantiate(prefab) : new GameObject("SoundEffect").AddComponent<AudioSource>();
            source.transform.position = position;
            source.clip = clip;
            source.outputAudioMixerGroup = sound.Group;
            source.loop = loop;
            source.priority = sound.Priority;
            source.volume = sound.Volume.Random();
            // With UseTimescaleAsPitch, a slowed game lowers the pitch. A time scale of 0 gives
            // pitch 0, which the lifetime formula above covers with its floor.
            source.pitch = sound.Pitch.Random() * (sound.UseTimescaleAsPitch ? Time.timeScale : 1f);
            source.spatialBlend = sound.Is2DSound ? 0f : 1f;
            // Rolloff and distances only matter to a 3D source, so a 2D sound leaves them at the
            // source's own values.
            if (!sound.Is2DSound)
            {
                source.rolloffMode = sound.VolumeRolloff;
                source.minDistance = sound.MinDistance;
                source.maxDistance = sound.MaxDistance;
            }

            return source;
        }
    }
}
