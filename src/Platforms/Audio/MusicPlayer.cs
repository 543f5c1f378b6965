/*
 * Plays layered music and playlists by creating one AudioSource per music layer and crossfading
 * between sets of sources with DOTween fades. StartPlaylist shuffles the track array and starts at
 * a random index; Update then moves to the next track whenever the first source of the current set
 * stops, wrapping to index 0. PlayStandaloneMusic clears the playlist so that Update stops
 * advancing. Old sources are never stopped directly: they fade to zero and are destroyed one
 * second after the fade ends.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace Platforms.Audio
{
    public class MusicPlayer : MonoBehaviour
    {
        private MusicSetting _currentMusic;
        private MusicSetting _currentEnvLoop;

        /// <summary>
        /// Sources for the current music, one per layer. Update polls the source at index 0 to tell
        /// when a track has ended.
        /// </summary>
        private List<AudioSource> _audioSourcesMusic;
        private List<AudioSource> _audioSourcesEnvironment;

        private int _currentPlayListPosition;
        private PlaylistSetting _currentPlaylist;

        public void StartPlaylist(PlaylistSetting playlist)
        {
            // Restarts only for a different playlist or when no music sources exist, so repeated
            // calls with the same playlist keep the current track running.
            if (_currentPlaylist != playlist || _audioSourcesMusic == null || _audioSourcesMusic.Count == 0)
            {
                _currentPlaylist = playlist;
                _currentPlayListPosition = Random.Range(0, playlist.MusicTracks.Length);

                // The start index is picked before the shuffle, so it selects a position in the
                // shuffled order, not a particular track.
                ArrayUtils.Shuffle(_currentPlaylist.MusicTracks, new System.Random());
                // loop is false so the source stops at the end of its clip, which is what lets
                // Update notice it and move on.
                PlayMusic(_currentPlaylist.MusicTracks[_currentPlayListPosition], false);
            }
        }

        public void Update()
        {
            if (_currentPlaylist != null && _audioSourcesMusic != null && _audioSourcesMusic.Count > 0 &&
                !_audioSourcesMusic[0].isPlaying)
            {
                _currentPlayListPosition++;
                if (_currentPlayListPosition >= _currentPlaylist.MusicTracks.Length)
                {
                    _currentPlayListPosition = 0;
                }

                // force is true because with a single track the index goes 0, 1, then wraps to 0,
                // giving the same MusicSetting; without force the same-music check would skip the
                // replay.
                PlayMusic(_currentPlaylist.MusicTracks[_currentPlayListPosition], false, true);
            }
        }

        public void StopCurrentMusic(float overrideCrossFade = -1)
        {
            // A negative overrideCrossFade, the default, means using
            // Runtime.Configuration.MusicCrossFadeTime; a value of 0 or more replaces it.
            float crossFadeTime = overrideCrossFade >= 0 ? overrideCrossFade : Runtime.Configuration.MusicCrossFadeTime;
            _currentMusic = null;
            if (_audioSourcesMusic != null)
            {
                foreach (AudioSource a in _audioSourcesMusic)
                {
                    if (a != null)
                    {
                        a.DOFade(0, crossFadeTime);
                        // Destroying one second after the fade lets the tween finish first; with a
                        // 2 s crossfade, the object goes away at 3 s.
                        Destroy(a.gameObject, crossFadeTime + 1);
                    }
                }

                _audioSourcesMusic.Clear();
            }
        }

        public void PlayStandaloneMusic(MusicSetting musicSetting, bool loop = true, float overrideCrossFade = -1, float startTime = 0)
        {
            _currentPlaylist = null;
            PlayMusic(musicSetting, loop, false, overrideCrossFade, startTime);
        }

        private void PlayMusic(MusicSetting musicSetting, bool loop = true, bool force = false, float overrideCrossFade = -1, float startTime = 0)
        {
            float crossFadeTime = overrideCrossFade >= 0 ? overrideCrossFade : Runtime.Configuration.MusicCrossFadeTime;
            if (_currentMusic == null || _currentMusic != musicSetting || force)
            {
                _currentMusic = musicSetting;
                PlayMusic(ref _audioSourcesMusic, musicSetting, loop, crossFadeTime, startTime);
            }

            if (_currentEnvLoop != null)
            {
                _currentEnvLoop = null;
                PlayMusic(ref _audioSourcesEnvironment, null, loop, crossFadeTime, startTime);
            }
        }

        /// <summary>
        /// The list is passed by ref because new music replaces it with a fresh list. The old list
        /// is dropped once its sources are scheduled to fade and be destroyed.
        /// </summary>
        private void PlayMusic(ref List<AudioSource> audioSources, MusicSetting music, bool loop = true, float overrideCrossFade = -1, float startTime = 0)
        {
            float crossFadeTime = overrideCrossFade >= 0 ? overrideCrossFade : Runtime.Configuration.MusicCrossFadeTime;
            if (audioSources != null)
            {
                foreach (AudioSource a in audioSources)
                {
                    if (a != null)
                    {
                        a.DOFade(0, crossFadeTime);
                        Destroy(a.gameObject, crossFadeTime + 1);
                    }
                }
            }

            if (music != null)
            {
                audioSources = new List<AudioSource>();
                foreach (MusicLayer layer in music.Layers)
                {
                    AudioSource source = Instantiate(Runtime.Configuration.MusicPrefab, transform);
                    source.clip = layer.Clip;
                    source.outputAudioMixerGroup = layer.Group;
                    // Starting at volume 0 and tweening to the layer's volume over the crossfade
                    // time makes the new music overlap the fade-out of the old sources.
                    source.volume = 0;
                    source.loop = loop;
                    source.time = startTime;
                    source.Play();
                    source.DOFade(layer.Volume, crossFadeTime);
                    audioSources.Add(source);
                }
            }
        }
        
        private IEnumerator FadeDelayed(AudioSource source, float delay, float endValue, float duration)
        {
            yield return new WaitForSecondsRealtime(delay);
            source.DOFade(endValue, duration);
        }

        /// <summary>
        /// Uses a fixed 2 s fade and 3 s destroy instead of the configured crossfade. Destroy(this)
        /// removes only this component, not its game object.
        /// </summary>
        public void FadeAllOutAndDestroy()
        {
            FadeOut(ref _audioSourcesMusic);
            FadeOut(ref _audioSourcesEnvironment);
            Destroy(this);
        }

        private void FadeOut(ref List<AudioSource> audioSources)
        {
            if (audioSources != null)
            {
                foreach (AudioSource a in audioSources)
                {
                    if (a != null)
                    {
                        a.DOFade(0, 2);
                        Destroy(a.gameObject, 3);
                    }
                }
            }
        }
    }
}
