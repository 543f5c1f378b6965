/*
 * Runs the main menu: on enable it resets time scale, saves progress, hides every sub-screen and
 * subscribes to the intro-finished and news/promo change events. The intro video plays at most
 * once per application run, and only when the skip setting is off; otherwise IntroFinished runs
 * straight away. IntroFinished starts the theme music, fills the news and promo panels, starts the
 * unlock check and starts a looping background updater. Update ignores input until the intro is
 * over and then polls each button every frame, opening the matching screen. OnDisable removes the
 * three handlers added in OnEnable, so re-enabling the menu does not stack duplicates.
 */
using System.Collections;

using Platforms;
using Platforms.News;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI
{
  public class StartMenu : MonoBehaviour
  {
    public IntroVideoPlayer IntroVideoPlayer;

    public ExposedButton   StartGameButton;
    public ExposedButton   OptionsButton;
    public ExposedButton   ExitButton;
    public ExposedButton   DiscordButton;
    public ExposedButton   MobileButton;
    public ExposedButton   CreditsButton;
    public ExposedButton   CompendiumButton;
    public Image           Background;
    public Sprite          DefaultBackground;
    public Sprite          SupporterBackground;
    public Sprite          DefaultBackgroundNoBlob;
    public Sprite          SupporterBackgroundNoBlob;
    public OptionsMenu     OptionsMenu;
    public SelectSaveSlotScreen     SaveSlotScreen;
    [FormerlySerializedAs("StartGameScreen")]
    public CharacterSelectionScreen CharacterSelectionScreen;
    public WelcomePopup    WelcomePopup;
    public CreditsScreen   CreditsScreen;
    public CompendiumScreen   CompendiumScreen;
    public TextMeshProUGUI VersionNumberLabel;
    public NewsPanel       NewsPanel;
    public PromoPanel      PromoPanel;

    /// <summary>
    /// Static, so it survives this component being disabled, destroyed or re-created; once set,
    /// later menu visits skip straight to IntroFinished.
    /// </summary>
    private static bool _hasPlayedIntro;

    /// <summary>
    /// Blocks all button handling in Update while the video runs.
    /// </summary>
    private bool _introPlaying;
    
    public void OnEnable()
    {
      // ShowSupporterBackground waits with WaitForSeconds, which uses scaled time, so a time scale
      // left at 0 would stall the background refresh.
      Time.timeScale = 1;
      Runtime.Progress.SaveProgress();

      OptionsMenu.Show(false);
      SaveSlotScreen.Show(false);
      CharacterSelectionScreen.Show(false);
      CreditsScreen.Show(false);
      CompendiumScreen.Show(false);
      IntroVideoPlayer.gameObject.SetActive(false);
      // Subscribed before PlayVideo so the finish event cannot fire with no listener.
      IntroVideoPlayer.OnFinished += IntroFinished;
      NewsSystem.OnActiveNewsItemChanged += HandleActiveNewsItemChanged;
      NewsSystem.OnActivePromoItemChanged += HandleActivePromoItemChanged;

      VersionNumberLabel.text = "v"+Application.version;
      
      Runtime.Instance.NotificationScreen.Clear();

      // Both conditions must hold: intro not yet played this run and the skip setting Off.
      if (!_hasPlayedIntro && Runtime.Settings.ActiveSettings.SkipIntroVideo == Platforms.Settings.OnOff.Off)
      {
        IntroVideoPlayer.gameObject.SetActive(true);
        IntroVideoPlayer.PlayVideo(Gameplay.EVideoType.Intro);
        _introPlaying     = true;
        _hasPlayedIntro   = true;
      }
      else
      {
        _introPlaying = false;
        IntroVideoPlayer.gameObject.SetActive(false);

        // Runs the post-intro setup directly, since no video will raise OnFinished.
        IntroFinished();
      }
    }

    private void IntroFinished()
    {
      IntroVideoPlayer.gameObject.SetActive(false); 
      _introPlaying = false;
      
      Runtime.Instance.MusicPlayer.PlayStandaloneMusic(Runtime.Configuration.AudioSettings.MainTheme,true);

      // Panels start with the current items; later changes arrive through the two handlers
      // subscribed in OnEnable.
      NewsPanel.Init(NewsSystem.ActiveNewsItem);
      PromoPanel.Init(NewsSystem.ActivePromoItem);
      
      StartCoroutine(Runtime.Progress.CheckUnlocksOnStart());

      // Started here, not in OnEnable, so the background is only set once the intro is done.
      StartCoroutine(ShowSupporterBackground());
    }

    /// <summary>
    /// Re-checks every 5 seconds, so a supporter pack installed while the menu is open, or the
    /// promo panel appearing or vanishing, changes the sprite within one interval. The NoBlob
    /// variants are used whenever the promo panel is visible.
    /// </summary>
    private IEnumerator ShowSupporterBackground()
    {
      while (true)
      {
        if (Runtime.PlatformHandler.IsDlcInstalled(EDlcType.SupporterPack))
        {
          if (PromoPanel.gameObject.activeInHierarchy)
          {
            Background.sprite = SupporterBackgroundNoBlob;
          }
          else
          {
            Background.sprite = SupporterBackground;
          }
        }
        else
        {
          if (PromoPanel.gameObject.activeInHierarchy)
          {
            Background.sprite = DefaultBackgroundNoBlob;
          }
          else
          {
            Background.sprite = DefaultBackground;
          }
        }

        yield return new WaitForSeconds(5);
      }
    }

    private void HandleActiveNewsItemChanged(NewsItem obj)
    {
      NewsPanel.Init(obj);
    }

    private void HandleActivePromoItemChanged(PromoItem promoItem)
    {
      PromoPanel.Init(promoItem);
    }

    public void Update()
    {
      if (_introPlaying || IntroVideoPlayer.gameObject.activeInHierarchy)
      {
        return;
      }

      // && binds tighter than ||: if the selected object is a news or promo panel that is no
      // longer active, selection moves to the start button so controller navigation is not left on
      // a hidden element.
      if (!NewsPanel.gameObject.activeInHierarchy && EventSystem.current.currentSelectedGameObject == NewsPanel.gameObject ||
          !PromoPanel.gameObject.activeInHierarchy && EventSystem.current.currentSelectedGameObject == PromoPanel.gameObject)
      {
        StartGameButton.Select();
      }
      
      if (StartGameButton.Clicked())
      {
        SaveSlotScreen.Show(true);
      }

      if (CompendiumButton.Clicked())
      {
        CompendiumScreen.Show(true);
      }

      if (CreditsButton.Clicked())
      {
        CreditsScreen.Show(true);
      }

      if (OptionsButton.Clicked())
      {
        OptionsMenu.Show(true);
      }

      if (ExitButton.Clicked())
      {
        // Progress is saved before quitting so the last state is written.
        Runtime.Progress.SaveProgress();
        Application.Quit();
      }

      if (DiscordButton.Clicked())
      {
        Application.OpenURL("https://discord.gg/example");
      }

      if (MobileButton.Clicked())
      {
        Application.OpenURL("https://game.example/mobile/");
      }
    }

    public void OnDisable()
    {
      // NewsSystem events are static, so without this a disabled menu would keep receiving panel
      // updates.
      NewsSystem.OnActiveNewsItemChanged -= HandleActiveNewsItemChanged;
      NewsSystem.OnActivePromoItemChanged -= HandleActivePromoItemChanged;
      IntroVideoPlayer.OnFinished -= IntroFinished;
    }
  }
}
