/*
 * Shows one material from a list and lets the player step through it with left and right buttons
 * that wrap around. Init takes the list and an optional starting material, shows it without
 * raising OnMaterialChanged, and hides the arrows when the list has one material or none. Each
 * step shows the new material and raises the event, and a language change redraws the current one
 * without changing the index.
 */
using Gameplay.Items.Settings;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class MaterialChooser : SelectableUIElement
    {
        public Image MaterialImage;
        public TextMeshProUGUI MaterialLabel;

        public ExposedButton LeftButton;
        public ExposedButton RightButton;

        private List<ItemMaterialSetting> _materialSettings;
        private int _selectedIndex;

        public event Action<ItemMaterialSetting> OnMaterialChanged;

        public void Init(List<ItemMaterialSetting> materials, ItemMaterialSetting selectedMaterial = null)
        {
            _materialSettings = materials;

            int index = 0;
            if (selectedMaterial != null)
            {
                index = _materialSettings.IndexOf(selectedMaterial);
            }

            // The first display does not raise OnMaterialChanged.
            SetSelectedIndex(index, false);

            bool show = _materialSettings.Count > 1;
            LeftButton.gameObject.SetActive(show);
            RightButton.gameObject.SetActive(show);
        }

        protected override void Update()
        {
            base.Update();

            if (LeftButton.Clicked())
            {
                LeftButtonClicked();
            }
            if (RightButton.Clicked())
            {
                RightButtonClicked();
            }
        }

        /// <summary>
        /// Listens for language changes only while enabled; OnDisable removes the handler again.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            Platforms.Settings.PlatformSettings.OnLanguageChange += OnLanguageChange;
        }

        private void OnLanguageChange()
        {
            SetSelectedIndex(_selectedIndex);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Platforms.Settings.PlatformSettings.OnLanguageChange -= OnLanguageChange;
        }

        /// <summary>
        /// Wraps below zero: with 3 materials, stepping left from 0 gives -1 + 3 = 2.
        /// </summary>
        private void LeftButtonClicked()
        {
            _selectedIndex--;

            if (_selectedIndex < 0)
            {
                _selectedIndex += _materialSettings.Count;
            }

            SetSelectedIndex(_selectedIndex);
        }

        /// <summary>
        /// Wraps past the end: with 3 materials, stepping right from 2 gives 3 - 3 = 0.
        /// </summary>
        private void RightButtonClicked()
        {
            _selectedIndex++;
            if (_selectedIndex >= _materialSettings.Count)
            {
                _selectedIndex -= _materialSettings.Count;
            }

            SetSelectedIndex(_selectedIndex);
        }

        private void SetSelectedIndex(int index, bool triggerEvent = true) {
            _selectedIndex = index;
            var material = GetSelectedMaterial();

            MaterialImage.sprite = material.Image;
            MaterialLabel.text = material.Name.ToString();

            if (triggerEvent && OnMaterialChanged != null)
            {
                OnMaterialChanged(material);
            }
        }

        /// <summary>
        /// Returns null for a negative index, otherwise the material at that index.
        /// </summary>
        public ItemMaterialSetting GetSelectedMaterial()
        {
            if (_selectedIndex < 0)
            {
                return null;
            }
            return _materialSettings[_selectedIndex];
        }
    }
}
