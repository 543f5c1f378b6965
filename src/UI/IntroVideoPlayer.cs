/*
 * Plays a configured intro video over a full-screen canvas and reports when it ends. PlayAndWait
 * is the coroutine entry point: it stops the music, activates the object, calls PlayVideo, then
 * yields each frame until Update sets Finished, after which it hides itself and starts the main
 * theme. PlayVideo assigns the clip, clears the render texture and starts asynchronous
 * preparation. Update starts playback once the clip is prepared and detects the end, a skip click
 * or a loading timeout, then raises OnFinished and fades the canvas out.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using Gameplay;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;
using Platforms;

namespace UI
{
  public class IntroVideoPlayer : MonoBehaviour
  {
    public ExposedButton SkipButton;
    public VideoPlayer VideoPlayer;
    public CanvasGroup Canvas;
    public CanvasGroup LoadingCanvas;
    
    public AudioSource Audio;
    
    private bool _skipped;
    public event Action OnFinished;
    internal bool Finished;
    private bool _started;
    private float _loadingTimer;

    public IEnumerator PlayAndWait(EVideoType video)
    {
      var match = Runtime.Configuration.Videos.FirstOrDefault(c => c.Type == video);
      // The video plays only when a config entry with a clip exists and the skip-intro setting is
      // Off; otherwise the coroutine ends at once without touching music or visibility.
      if (match != null && match.Clip != null && Runtime.Settings.ActiveSettings.SkipIntroVideo == Platforms.Settings.OnOff.Off)
      {
        Runtime.Instance.MusicPlayer.StopCurrentMusic(0.01f);
        gameObject.SetActive(true);
        PlayVideo(video);
        while (!Finished)
        {
          yield return true;
        }
        gameObject.SetActive(false);
        Runtime.Instance.MusicPlayer.PlayStandaloneMusic(Runtime.Configuration.AudioSettings.MainTheme, true, -1f, 20.5f);
      }
    }
    

    public void PlayVideo(EVideoType video)
    {
      // First throws when no entry matches, so a direct caller must pass a configured type;
      // PlayAndWait checks this beforehand.
      var match = Runtime.Configuration.Videos.First(c => c.Type == video);
      

      VideoPlayer.clip = match.Clip;
      Finished = false;
      _skipped = false;
      VideoPlayer.enabled = true;
      Canvas.blocksRaycasts = true;
      Canvas.alpha = 1;
      LoadingCanvas.alpha = 1;
      
      // Clearing the target texture to transparent means no earlier image remains visible while
      // the new clip prepares.
      var commandBuffer = new CommandBuffer();
      commandBuffer.SetRenderTarget(VideoPlayer.targetTexture);
      commandBuffer.ClearRenderTarget(true, true, Color.clear);
      Graphics.ExecuteCommandBuffer(commandBuffer);
      commandBuffer.Dispose();
      VideoPlayer.Prepare();
      _started = false;
      _loadingTimer = 0f;
      
      Audio.volume = Runtime.Configuration.AudioSettings.IntroVolume;
    }
    
    public void Update()
    {
      Audio.volume = Runtime.Configuration.AudioSettings.IntroVolume;

      if (!_started && VideoPlayer.isPrepared)
      {
        LoadingCanvas.DOFade(0f, 0.1f);
        _started = true;
        VideoPlayer.Play();
      }
      else if (!_started)
      {
        _loadingTimer += Time.unscaledDeltaTime;
        // Counts unscaled time only while unprepared; past 10 seconds the video counts as skipped,
        // so the finish check below ends it.
        if (_loadingTimer > 10f)
        {
          _skipped = true;
        }
      }

      if (SkipButton.Clicked())
      {
        _skipped = true;
        VideoPlayer.Stop();
      }
      if (!Finished)
      {
        // The Finished guard makes OnFinished fire once per PlayVideo, either on skip or when the
        // last frame (frameCount - 1) is reached.
        if (_skipped || VideoPlayer.frame == (long) VideoPlayer.frameCount - 1)
        {
          OnFinished?.Invoke();
          Finished = true;
          VideoPlayer.enabled = false;
          Canvas.DOFade(0, 1);
          Canvas.blocksRaycasts = false;
        }
      }
    }
  }
}
