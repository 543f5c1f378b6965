/*
 * Shows a fighter in its chosen skin and lets the player swap skins through a popup. Init stores
 * the fighter and skin, and hides the selection button unless more than one available skin exists.
 * A button click starts a coroutine that waits on the popup; afterward the resulting skin is
 * stored, OnSkinChanged is raised and the display is rebuilt. A language change reruns Init with
 * the stored values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Enemies.Settings;
using Gameplay.Fighters;
using Gameplay.Fighters.Settings;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Platforms;
using Platforms.Settings;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class FighterSkinSelector : MonoBehaviour
    {
        public AnimatedCharacter FighterDisplay;
        public ExposedButton SkinSelectionButton;
        
        public ItemSelectionPopup SkinSelectionPopup;

        private FighterSetting _fighter;
        private SkinSetting _selectedSkin;
        public event Action OnSkinChanged;

        public void Init(FighterSetting fighter, SkinSetting skin)
        {
            _fighter = fighter;
            _selectedSkin = skin;
            // Counts skin settings in the configuration, not unlocked items. With exactly one, the
            // button is hidden.
            int availableSkins = Runtime.Configuration.Skins.Count(s => s.Fighter == fighter && s.IsAvailable);
            SkinSelectionButton.gameObject.SetActive(availableSkins > 1);

            FighterDisplay.Init(fighter, this._selectedSkin, null);
        }

        protected void Update()
        {
            // The IsShown guard keeps a click while the popup is open from starting a second
            // coroutine.
            if (SkinSelectionButton.Clicked() && !SkinSelectionPopup.IsShown())
            {
                StartCoroutine(WaitForSkinSelection());
            }
        }

        private IEnumerator WaitForSkinSelection()
        {
            // Offers only unlocked skin items for this fighter whose skin is available, each as
            // freshly generated data.
            var skins = Runtime.Configuration.Items.Where(i => !i.IsLocked && i.Type == EPickupItemType.Skin && i.Fighter == _fighter && i.Skin.IsAvailable).Select(s => s.GenerateData()).ToList();
            yield return SkinSelectionPopup.Show(skins);
            if (Runtime.CurrentControlScheme != EControlScheme.Mouse)
            {
                // Returns focus to this object for keyboard and gamepad navigation.
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            // Keeps the current skin, or the fighter's DefaultSkin when none is set, unless the
            // popup returned a skin and HasBeenClosed is false. OnSkinChanged is raised even when
            // the skin did not change.
            SkinSetting newSkin = _selectedSkin ?? _fighter.DefaultSkin;
            if (SkinSelectionPopup.GetSelectedItem != null && SkinSelectionPopup.GetSelectedItem.Setting.Skin != null && SkinSelectionPopup.HasBeenClosed == false)
            {
                newSkin = SkinSelectionPopup.GetSelectedItem.Setting.Skin;
            }

            _selectedSkin = newSkin;
            OnSkinChanged?.Invoke();

            FighterDisplay.Init(_fighter, _selectedSkin, null);
        }

        public SkinSetting GetSelectedSkin()
        {
            return _selectedSkin;
        }

        protected void OnEnable()
        {
            PlatformSettings.OnLanguageChange += OnLanguageChange;
        }

        void OnLanguageChange()
        {
            Init(_fighter, _selectedSkin);
        }

        protected void OnDisable()
        {
            PlatformSettings.OnLanguageChange -= OnLanguageChange;
        }

        public void ShowSprite(bool show)
        {
            // While the popup is open the sprite stays hidden, whatever the caller asks.
            if (show && SkinSelectionPopup.IsShown())
            {
                show = false;
            }
            FighterDisplay.Renderer.enabled = show;
        }

        public FighterSetting GetSelectedFighter()
        {
            return _fighter;
        }
    }
}
