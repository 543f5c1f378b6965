/*
 * Lets the player pick a difficulty level from 0 up to the lower of the configured maximum and the
 * unlocked level. Step buttons move one level, and min and max buttons jump to either end. Every
 * change goes through SetSelectedIndex, which looks up the matching difficulty modifier and
 * refreshes the level label, description and sprite. While enabled, the same refresh also runs on
 * a language change. Button enable states are recomputed every frame from SelectedDebtLevel.
 */
using Gameplay.Difficulty;
using Platforms;
using Platforms.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using Utils;

namespace UI
{
    public class DebtLevelChooser  : SelectableUIElement
    {
        public ExposedButton LeftButton;
        public ExposedButton RightButton;
        public ExposedButton MinButton;
        public ExposedButton MaxButton;
        
        public Image DebtImage;
        public TextMeshProUGUI DebtLevelLabel;
        public TextMeshProUGUI ModifierLabel;

        private int _maxDebtLevel;
        internal int SelectedDebtLevel;
        internal DifficultyModifierSetting SelectedDifficultyModifier;

        public void Init(int selectedLevel)
        {
            SelectedDebtLevel = selectedLevel;
            // The cap is the smaller of the two values. For example, 10 configured and 3 unlocked
            // gives a cap of 3.
            _maxDebtLevel = Mathf.Min(Runtime.Configuration.MaxDifficultyLevel,
                Runtime.Progress.ProgressData.UnlockedDifficultyLevel);

            // selectedLevel is not clamped to the cap, so it must already be a valid index into
            // both the difficulty and sprite arrays.
            SetSelectedIndex(selectedLevel);
            
            LeftButton.interactable = SelectedDebtLevel > 0;
            RightButton.interactable = SelectedDebtLevel < _maxDebtLevel;
            MinButton.interactable = SelectedDebtLevel > 0;
            MaxButton.interactable = SelectedDebtLevel < _maxDebtLevel;
        }
        protected override void Update()
        {
            base.Update();
            LeftButton.interactable = SelectedDebtLevel > 0;
            RightButton.interactable = SelectedDebtLevel < _maxDebtLevel;
            MinButton.interactable = SelectedDebtLevel > 0;
            MaxButton.interactable = SelectedDebtLevel < _maxDebtLevel;
            // All four buttons are checked in the same frame, so clicks that land together apply
            // in this order. Each check receives whether this chooser is currently selected.
            if (LeftButton.Clicked(true, IsSelected()))
            {
                LeftButtonClicked();        
            }
            
            if (RightButton.Clicked(true, IsSelected()))
            {
                RightButtonClicked();        
            }

            if (MinButton.Clicked(true, IsSelected()))
            {
                MinButtonClicked();        
            }
         
            if (MaxButton.Clicked(true, IsSelected()))
            {
                MaxButtonClicked();        
            }
        }
        
        
        protected override void OnEnable()
        {
            base.OnEnable();
            // The handler is attached only while enabled and detached in OnDisable, so the static
            // event neither refreshes a hidden chooser nor keeps holding a reference to it.
            PlatformSettings.OnLanguageChange += OnLanguageChange;
        }
        

        void OnLanguageChange()
        {
            SetSelectedIndex(SelectedDebtLevel);
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            PlatformSettings.OnLanguageChange -= OnLanguageChange;
        }
        void MinButtonClicked()
        {
            SelectedDebtLevel = 0;
            SetSelectedIndex(SelectedDebtLevel);
        }

        void MaxButtonClicked()
        {
            SelectedDebtLevel =  _maxDebtLevel;
            SetSelectedIndex(SelectedDebtLevel);
        }
        
        void LeftButtonClicked()
        {
            SelectedDebtLevel--;
            // Clamps at 0, so stepping left from level 0 stays at 0.
            if (SelectedDebtLevel < 0)
            {
                SelectedDebtLevel = 0;
            }

            SetSelectedIndex(SelectedDebtLevel);
        }
        
        void RightButtonClicked()
        {
            SelectedDebtLevel++;
            // Clamps at the cap. With a cap of 3, stepping right from 3 gives 4, which is set back
            // to 3.
            if (SelectedDebtLevel  >= _maxDebtLevel)
            {
                SelectedDebtLevel = _maxDebtLevel;
            }

            SetSelectedIndex(SelectedDebtLevel);
        }

        /// <summary>
        /// All label, description and sprite updates go through this method, and it indexes the
        /// configuration arrays without range checks.
        /// </summary>
        void SetSelectedIndex(int index)
        {
            SelectedDebtLevel = index;
            var modifier = GetSelectedDifficultyLevel();
            SelectedDifficultyModifier = modifier;
            
            // The localized template receives the level as its Number value.
            DebtLevelLabel.text = LocaHelper.GetTranslation("StartScene/DebtLevelScreen/Level",new []
            {
                new ValueTuple<string, string>("Number", SelectedDebtLevel.ToCompactNumberString())
            });
            ModifierLabel.text = modifier.Description.ToString();
            DebtImage.sprite = Runtime.Configuration.DifficultyLevelSprites[SelectedDebtLevel];
        }




        /// <summary>
        /// Returns null for a negative level. Otherwise the level is used directly as the index
        /// into DifficultyLevels.
        /// </summary>
        public DifficultyModifierSetting GetSelectedDifficultyLevel()
        {
            if (SelectedDebtLevel < 0)
            {
                return null;
            }

            return Runtime.Configuration.DifficultyLevels[SelectedDebtLevel];
        }

    }
}
