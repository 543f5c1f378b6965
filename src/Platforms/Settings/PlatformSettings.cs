/*
 * Holds the player's settings and pushes them into the engine. SettingsData is a flat, copyable
 * value bag. PlatformSettings.Init fills it in a fixed order: it copies the platform defaults and
 * replaces them with saved settings if the platform handler returns any. It then applies language,
 * fonts, screen, vsync and audio, and saves. ApplySettings and ApplySoundSettings can run again
 * after ActiveSettings changes, and OnLanguageChange tells listeners when the localization
 * language was switched or adopted.
 */
using Gameplay.Fighters.Settings;
using System;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Platforms.Persistency;
using UnityEngine;
using Utils;
using I2.Loc;
using System.Linq;

namespace Platforms.Settings
{
    [Serializable]
    public class SettingsData
    {
        [HideInInspector]
        public int Version;


        /// <summary>
        /// AssignDefaultSettings stamps this on the defaults copy; loaded settings replace that
        /// copy and keep whatever version they were saved with.
        /// </summary>
        public static int CurrentVersion => 1;


        public GameSpeed Speed;

        public OnOff ShowMouseInputs;
        public OnOff ShowKeyboardHotkeys;
        public OnOff VSyncEnabled = OnOff.On;
        public OnOff SkipIntroVideo;

        public int ScreenWidth;
        public int ScreenHeight;
        [ValueDropdown("@Runtime.Configuration.GetLanguageCodes()")]
        public string LanguageCode;
        public FullScreenMode FullscreenMode;

        public bool TouchInput;
        public bool GamepadOnly;
        public bool ShowResolutionSettings;

        public float MusicVolume = 0.5f;
        public float SFXVolume = 0.5f;
        public float UIVolume = 0.5f;
        public float ScrollSpeed = 3f;

        /// <summary>
        /// Field-by-field copy that leaves out Version, so the copy starts at 0 until the caller
        /// sets it.
        /// </summary>
        public SettingsData Copy()
        {
            var newData = new SettingsData();
            newData.ScreenHeight = ScreenHeight;
            newData.ScreenWidth = ScreenWidth;
            newData.FullscreenMode = FullscreenMode;
            newData.Speed = this.Speed;
            newData.TouchInput = this.TouchInput;
            newData.GamepadOnly = this.GamepadOnly;
            newData.ShowResolutionSettings = ShowResolutionSettings;
            newData.MusicVolume = MusicVolume;
            newData.LanguageCode = LanguageCode;
            newData.ShowMouseInputs = ShowMouseInputs;
            newData.ShowKeyboardHotkeys = ShowKeyboardHotkeys;
            newData.SFXVolume = SFXVolume;
            newData.UIVolume = UIVolume;
            newData.ScrollSpeed = ScrollSpeed;
            newData.VSyncEnabled = VSyncEnabled;
            newData.SkipIntroVideo = this.SkipIntroVideo;
            return newData;
        }
    }

    public class PlatformSettings
    {
        /// <summary>
        /// Static, so subscribers hear changes from any PlatformSettings instance.
        /// </summary>
        public static event Action OnLanguageChange;
        public SettingsData ActiveSettings;

        public DefaultSettings DefaultSettings;

        public void Init()
        {
            // Defaults must come first: LoadSettings keeps them when nothing is saved, and
            // ApplySettings reads DefaultSettings.
            AssignDefaultSettings();
            LoadSettings();
            ApplySettings();
            // Saving last writes back values ApplySettings may have filled in, such as the
            // language code.
            SaveSettings();
        }

        public void SaveSettings()
        {
            Runtime.PlatformHandler.SaveSettings(ActiveSettings);
        }
        public void ApplySettings()
        {
            // An empty stored code adopts the localization manager's current language instead of
            // switching it; OnLanguageChange fires in both branches.
            if (LocalizationManager.CurrentLanguageCode != ActiveSettings.LanguageCode)
            {
                if (string.IsNullOrEmpty(ActiveSettings.LanguageCode))
                {
                    ActiveSettings.LanguageCode = LocalizationManager.CurrentLanguageCode;
                }
                else
                {
                    LocalizationManager.SetLanguageAndCode(LocalizationManager.GetLanguageFromCode(ActiveSettings.LanguageCode, true), ActiveSettings.LanguageCode, true, false);
                }
                OnLanguageChange?.Invoke();
            }
            // Japanese, Korean and Simplified Chinese get their own fallback font lists for both
            // bold and regular main fonts; every other code gets the default lists. ToList builds
            // new lists rather than sharing the configured sequences.
            switch (ActiveSettings.LanguageCode)
            {
                case "ja":
                    Runtime.Configuration.BoldFontOrder.MainFont.fallbackFontAssetTable = 
                        Runtime.Configuration.BoldFontOrder.JapaneseFontOrder.ToList();

                    Runtime.Configuration.RegularFontOrder.MainFont.fallbackFontAssetTable =
                        Runtime.Configuration.RegularFontOrder.JapaneseFontOrder.ToList();
                    break;
                case "ko":
                    Runtime.Configuration.BoldFontOrder.MainFont.fallbackFontAssetTable =
                        Runtime.Configuration.BoldFontOrder.KoreanFontOrder.ToList();

                    Runtime.Configuration.RegularFontOrder.MainFont.fallbackFontAssetTable =
                        Runtime.Configuration.RegularFontOrder.KoreanFontOrder.ToList();
                    break;
                case "zh-CN":
                    Runtime.Configuration.BoldFontOrder.MainFont.fallbackFontAssetTable =
                        Runtime.Configuration.BoldFontOrder.ChineseSimplifiedFontOrder.ToList();

                    Runtime.Configuration.RegularFontOrder.MainFont.fallbackFontAssetTable =
                        Runtime.Configuration.RegularFontOrder.ChineseSimplifiedFontOrder.ToList();
                    break;
                default:
                    Runtime.Configuration.BoldFontOrder.MainFont.fallbackFontAssetTable =
                        Runtime.Configuration.BoldFontOrder.DefaultFontOrder.ToList();

                    Runtime.Configuration.RegularFontOrder.MainFont.fallbackFontAssetTable = 
                        Runtime.Configuration.RegularFontOrder.DefaultFontOrder.ToList();
                    break;
            }

            // Resolution visibility always follows the platform defaults, overriding any saved
            // value.
            ActiveSettings.ShowResolutionSettings = DefaultSettings.Settings.ShowResolutionSettings;

            // Apply Screen Settings
            if(Screen.fullScreenMode != ActiveSettings.FullscreenMode)
            {
              // This changes only the mode at the current size; the size check below then applies
              // the stored width and height if they differ.
              Screen.SetResolution(Screen.width, Screen.height, ActiveSettings.FullscreenMode);
            }


            // Any value other than Off turns vsync on.
            QualitySettings.vSyncCount = ActiveSettings.VSyncEnabled == OnOff.Off ? 0 : 1;   
          

            if(Screen.width != ActiveSettings.ScreenWidth || Screen.height != ActiveSettings.ScreenHeight || Screen.fullScreenMode != ActiveSettings.FullscreenMode)
            {
             
               Screen.SetResolution(ActiveSettings.ScreenWidth, ActiveSettings.ScreenHeight, ActiveSettings.FullscreenMode);
            }         
  
            ApplySoundSettings();
            Application.targetFrameRate = 120;
        }

        public void ApplySoundSettings()
        {
            // Music is always applied; SFX and UI volumes are applied only when there is no game
            // instance or it is paused.
            Runtime.Configuration.MainMixer.SetFloat("MusicVolume", ActiveSettings.MusicVolume.PercentageToDecibel());
              

            if(Gameplay.Game.Instance == null || Gameplay.Game.Instance.IsPaused)
            {
               
               Runtime.Configuration.MainMixer.SetFloat("SFXVolume", ActiveSettings.SFXVolume.PercentageToDecibel());
               Runtime.Configuration.MainMixer.SetFloat("UIVolume", ActiveSettings.UIVolume.PercentageToDecibel());
            }      
        }

        void LoadSettings()
        {
            var settings = Runtime.PlatformHandler.LoadSettings();
            // A null result keeps the defaults copy made by AssignDefaultSettings.
            if (settings != null)
            {
                ActiveSettings = settings;
            }
        }

        public void AssignDefaultSettings()
        {
            // The first entry whose platform matches Runtime.CurrentPlatform is used.
            foreach (var d in Runtime.Configuration.DefaultSettings)
            {
                if (d.Platform == Runtime.CurrentPlatform)
                {
                    DefaultSettings = d;
                    break;
                }
            }

            ActiveSettings = DefaultSettings.Settings.Copy();
            // On a Steam Deck the copied defaults get a 1280x800 resolution before any saved
            // settings are loaded.
            if (Runtime.PlatformHandler.RunsOnSteamdeck())
            {
                ActiveSettings.ScreenHeight = 800;
                ActiveSettings.ScreenWidth = 1280;
            }
            ActiveSettings.Version = SettingsData.CurrentVersion;
        }
    }
}
