/*
 * Fills each chooser and slider from the active settings when the screen opens, then each frame
 * copies any row the player changed back into those settings. Chooser rows are applied together
 * through ApplySettings and volume sliders through ApplySoundSettings. Either kind of change sets
 * a flag that makes OnDisable save once when the screen closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Platforms;
using Platforms.Settings;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Options screen over Runtime.Settings.ActiveSettings. A changed row is written to the
    /// settings and applied at once; the settings are saved when the screen closes.
    /// </summary>
    public class OptionsMenu : MenuScreen
    {
        public ValueChooser SpeedChooser;
        public ValueChooser LanguageChooser;
        public ValueChooser FullscreenChooser;
        public ValueChooser ResolutionChooser;
        public ValueChooser VSyncChooser;
        public ValueChooser SkipIntroChooser;
        public ValueChooser MouseInputsChooser;
        public ValueChooser KeyboardHotkeysChooser;
        public ValueSlider MusicSlider;
        public ValueSlider SfxSlider;
        public ValueSlider UiSlider;

        /// <summary>
        /// Set by any applied change and cleared by the save, so opening and closing the screen
        /// without changes writes nothing.
        /// </summary>
        private bool _changed;

        protected override void Init()
        {
            SettingsData s = Runtime.Settings.ActiveSettings;
            InitChooser(SpeedChooser, "StartScene/OptionsScreen/GameSpeed", EnumValues<GameSpeed>(), s.Speed);
            InitChooser(LanguageChooser, "StartScene/OptionsScreen/Language", LocalizationManager.GetAllLanguagesCode(), s.LanguageCode);
            InitChooser(FullscreenChooser, "StartScene/OptionsScreen/Fullscreen", EnumValues<FullScreenMode>(), s.FullscreenMode);
            // The saved width and height are wrapped in a GameResolution so the chooser can select
            // it among the listed resolutions.
            InitChooser(ResolutionChooser, "StartScene/OptionsScreen/Resolution", GameResolution.GetAllResolutions(),
                new GameResolution { Width = s.ScreenWidth, Height = s.ScreenHeight });
            InitChooser(VSyncChooser, "StartScene/OptionsScreen/VSync", EnumValues<OnOff>(), s.VSyncEnabled);
            InitChooser(SkipIntroChooser, "StartScene/OptionsScreen/SkipIntro", EnumValues<OnOff>(), s.SkipIntroVideo);
            InitChooser(MouseInputsChooser, "StartScene/OptionsScreen/ShowMouseInputs", EnumValues<OnOff>(), s.ShowMouseInputs);
            InitChooser(KeyboardHotkeysChooser, "StartScene/OptionsScreen/ShowKeyboardHotkeys", EnumValues<OnOff>(), s.ShowKeyboardHotkeys);
            // Update still reads these two rows while they are hidden, but only a change the
            // chooser reports writes them.
            FullscreenChooser.gameObject.SetActive(s.ShowResolutionSettings);
            ResolutionChooser.gameObject.SetActive(s.ShowResolutionSettings);
            MusicSlider.Init("StartScene/OptionsScreen/MusicVolume", s.MusicVolume);
            SfxSlider.Init("StartScene/OptionsScreen/SFXVolume", s.SFXVolume);
            UiSlider.Init("StartScene/OptionsScreen/UIVolume", s.UIVolume);
        }

        protected override void Update()
        {
            SettingsData s = Runtime.Settings.ActiveSettings;
            bool changed = false;
            // Uses non-short-circuit |= so every chooser is read and reset each frame, even after
            // an earlier one reported a change. For example, changing VSync and Language in one
            // frame sets both and calls ApplySettings once.
            changed |= Read(SpeedChooser, ref s.Speed);
            changed |= Read(LanguageChooser, ref s.LanguageCode);
            changed |= Read(FullscreenChooser, ref s.FullscreenMode);
            // The resolution is read into a temporary because the settings keep width and height
            // as separate fields, and those fields are overwritten only when the chooser changed.
            GameResolution resolution = default;
            if (Read(ResolutionChooser, ref resolution))
            {
                s.ScreenWidth = resolution.Width;
                s.ScreenHeight = resolution.Height;
                changed = true;
            }
            changed |= Read(VSyncChooser, ref s.VSyncEnabled);
            changed |= Read(SkipIntroChooser, ref s.SkipIntroVideo);
            changed |= Read(MouseInputsChooser, ref s.ShowMouseInputs);
            changed |= Read(KeyboardHotkeysChooser, ref s.ShowKeyboardHotkeys);
            if (changed)
            {
                Runtime.Settings.ApplySettings();
                _changed = true;
            }

            // A difference on any one slider copies all three and then reapplies only the sound
            // settings. For example, moving music to 0.5 also writes the unchanged SFX and UI
            // values back with the same numbers.
            if (MusicSlider.GetValue() != s.MusicVolume || SfxSlider.GetValue() != s.SFXVolume || UiSlider.GetValue() != s.UIVolume)
            {
                s.MusicVolume = MusicSlider.GetValue();
                s.SFXVolume = SfxSlider.GetValue();
                s.UIVolume = UiSlider.GetValue();
                Runtime.Settings.ApplySoundSettings();
                _changed = true;
            }
            // Last, so a row changed in the frame before Back is taken before the screen closes.
            base.Update();
        }

        public void OnDisable()
        {
            // Saves at most once per visit, on close, rather than on every change.
            if (_changed)
            {
                Runtime.Settings.SaveSettings();
                _changed = false;
            }
        }

        /// <summary>
        /// Every value of the enum as a list, so the chooser for an enum setting offers all of its
        /// members.
        /// </summary>
        private static List<T> EnumValues<T>() where T : Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }

        private static void InitChooser<T>(ValueChooser chooser, string titleTerm, List<T> values, T current)
        {
            chooser.Init(titleTerm, values);
            chooser.SetSelectedValue(current);
        }

        /// <summary>
        /// Takes the chooser's value when the player changed it.
        /// </summary>
        private static bool Read<T>(ValueChooser chooser, ref T setting)
        {
            if (!chooser.WasChanged())
            {
                return false;
            }

            // Clears the flag first, so the same change is taken only once even though Update
            // reads every frame.
            chooser.ResetChanged();
            setting = chooser.GetSelectedValue<T>();
            return true;
        }
    }
}
