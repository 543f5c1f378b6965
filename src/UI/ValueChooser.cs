/*
 * Settings row that cycles through a list of values with left and right arrows and shows the
 * current value as text. Init stores the values as objects, selects the first one, and hides the
 * arrows when there are fewer than two values. Each click moves the index with wrap-around and
 * sets a changed flag, which callers read with WasChanged and clear with ResetChanged. Selection
 * events track focus, so the border shows only while the row is focused. A language change
 * retranslates both the title and the value text.
 */
using System;
using System.Linq;
using Platforms;
using Platforms.Settings;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace UI
{
    public class ValueChooser : Selectable
    {
        public TextMeshProUGUI TitleLabel;
        public ExposedButton LeftButton;
        public ExposedButton RightButton;
        public GameObject SelectedBorder;
        public TextMeshProUGUI ValueLabel;
        
        /// <summary>
        /// Values are boxed as object, so GetSelectedValue&lt;T&gt; works only when T matches the
        /// stored values; otherwise the cast throws an InvalidCastException.
        /// </summary>
        private System.Collections.Generic.List<object> _values;
        /// <summary>
        /// A value of -1 means no value is selected, which is the case for an empty list.
        /// </summary>
        private int _selectedIndex;

        private bool _wasChanged;
        private string _term;
        private bool _selected;
        private double _lastActionTime;

        public void Init<T>(string titleTerm, System.Collections.Generic.List<T> values)
        {
            _term = titleTerm;
            TitleLabel.text = I2.Loc.LocalizationManager.GetTermTranslation(titleTerm);
            Init(values.Cast<object>().ToList());
        }
        
        private void Init(System.Collections.Generic.List<object> values)
        {
            _wasChanged = false;
            _values = values;
            // An empty list gives index -1, so GetSelectedValue returns null and the value label
            // keeps its old text.
            SetSelectedIndex(_values.Count > 0 ? 0 : -1);
            bool showButtons = _values.Count > 1;
            LeftButton.gameObject.SetActive(showButtons);
            RightButton.gameObject.SetActive(showButtons);
            SelectedBorder.SetActive(false);
        }

        public void Update()
        {
            if (!Application.isPlaying) { return; }

            // Clicked uses the event (click sound, flags cleared) and checks the buttons' input
            // actions only while this row is selected.
            if (RightButton.Clicked(useEvent: true, _selected))
            {
                RightButtonClicked();
            }
            if (LeftButton.Clicked(useEvent: true, _selected))
            {
                LeftButtonClicked();
            }

            SelectedBorder.SetActive(_selected);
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
            SetSelectedIndex(_selectedIndex);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            PlatformSettings.OnLanguageChange -= OnLanguageChange;
            _selected = false;
        }



        private void LeftButtonClicked()
        {
            _selectedIndex--;
            // Wraps around: from index 0 with three values it moves to index 2.
            if (_selectedIndex < 0) { _selectedIndex += _values.Count; }
            SetSelectedIndex(_selectedIndex);
            _wasChanged = true;
        }

        private void RightButtonClicked()
        {
            _selectedIndex++;
            // From the last index it wraps back to 0.
            if (_selectedIndex >= _values.Count) { _selectedIndex -= _values.Count; }
            SetSelectedIndex(_selectedIndex);
            _wasChanged = true;
        }

        public void SetSelectedValue(object selected)
        {
            // A value that is not in the list makes IndexOf return -1, which selects nothing.
            SetSelectedIndex(_values.IndexOf(selected));
        }

        public void SetSelectedIndex(int index)
        {
            _selectedIndex = index;
            object selectedValue = GetSelectedValue();
            // Enums and bools get localized text; any other value is shown through ToString.
            if (ValueLabel != null && selectedValue != null)
            {
                ValueLabel.text = selectedValue.ToString();
                if (selectedValue is Enum selectedEnum)
                {
                    ValueLabel.text = selectedEnum.ToLocalizedString();
                }
                else if (selectedValue is bool boolValue)
                {
                    ValueLabel.text = boolValue.ToLocalizedString();
                }
            }
        }

        public object GetSelectedValue()
        {
            if (_selectedIndex < 0) { return null; }
            return _values[_selectedIndex];
        }

        public T GetSelectedValue<T>()
        {
            if (_selectedIndex < 0) { return default(T); }
            return (T)_values[_selectedIndex];
        }

        public bool WasChanged()
        {
            return _wasChanged;
        }

        public void ResetChanged()
        {
            _wasChanged = false;
        }
    }
}
