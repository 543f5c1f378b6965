/*
 * An inline array of tracks that MusicPlayer shuffles and plays in turn.
 */
namespace Platforms.Audio
{
    [System.Serializable]
    public class PlaylistSetting
    {
        public MusicSetting[] MusicTracks;
    }
}
