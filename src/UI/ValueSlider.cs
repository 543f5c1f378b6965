/*
 * Settings row that wraps a Slider. Init and SetValue set its value and GetValue reads it back,
 * while a language change retranslates the title. While the row holds UI focus it highlights its
 * border and nudges the slider from the first Rewired player's horizontal UI axis, so a gamepad or
 * keyboard can change the value without dragging the handle.
 */
using System;
using Platforms;
using Platforms.Settings;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UI
{
    public class ValueSlider : Selectable
    {
        public TextMeshProUGUI TitleLabel;
        public Slider Slider;
        public GameObject SelectedBorder;

        /// <summary>
        /// The localization term is kept so that the title can be retranslated.
        /// </summary>
        private string _term;
        private bool _selected;

        private double _lastSliderTime;
        
        public void Init(string titleTerm, float value)
        {
            _term = titleTerm;
            TitleLabel.text = I2.Loc.LocalizationManager.GetTermTranslation(titleTerm);
            Slider.value = value;
        }

        public void Update()
        {
            if (!Application.isPlaying) { return; }

            SelectedBorder.SetActive(_selected);
            
            if (_selected)
            {
                Player player = ReInput.players.GetPlayer(0);
                float horizontal = player.GetAxis(RewiredConsts.Action.UIHorizontal);
                float vertical = player.GetAxis(RewiredConsts.Action.UIVertical);
                // Steps at most every 0.05 s of real time, so a paused timescale does not stop it.
                // It needs a clear horizontal push while the vertical axis stays below 0.2, so
                // diagonal input does not move the slider.
                if (Time.realtimeSinceStartupAsDouble - _lastSliderTime > 0.05f && Mathf.Abs(horizontal) > 0.1f && Mathf.Abs(vertical) < 0.2f)
                {
                    // Each step moves the value by at most 0.01: a full push of 1.0 adds 0.01 and
                    // a half push of 0.5 adds 0.005. At the 0.05 s rate, holding full right moves
                    // it by at most about 0.2 per second, within the Slider's own limits.
                    Slider.value += Mathf.Clamp(horizontal * 0.01f, -0.01f, 0.01f);
                    _lastSliderTime = Time.realtimeSinceStartupAsDouble;
                }
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            _selected = true;
        }
        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            _selected = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            PlatformSettings.OnLanguageChange += OnLanguageChange;
            
            if (EventSystem.current != null)
            {
                // Focus is read again on enable because OnDisable clears the flag.
                _selected = EventSystem.current.currentSelectedGameObject == gameObject;
            }
            else
            {
                _selected = false;
            }
        }
        
        private void OnLanguageChange()
        {
            TitleLabel.text = I2.Loc.LocalizationManager.GetTermTranslation(_term);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            PlatformSettings.OnLanguageChange -= OnLanguageChange;
            _selected = false;
        }

        public void SetValue(float value)
        {
            Slider.value = value;
        }

        public float GetValue()
        {
            return Slider.value;
        }
    }
}
