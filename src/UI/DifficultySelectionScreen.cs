/*
 * Menu screen that hosts the debt level chooser. When Next is pressed in normal mode, it stores
 * the chosen level in the active save settings and opens the lucky paw selection. The static
 * LastSelectedDifficulty carries the choice across openings of the screen.
 */
using DG.Tweening;
using Platforms;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace UI
{
    public sealed class DifficultySelectionScreen : MenuScreen
    {
        internal static int LastSelectedDifficulty = -1;
        
        public ExposedButton NextButton;

        public DebtLevelChooser DebtLevelChooser;
        public LuckyPawSelectionScreen LuckyPawSelectionScreen;
        
        protected override void Init()
        {
            // -1 means no choice has been made yet, so the first Init starts the chooser at level
            // 0.
            if (LastSelectedDifficulty < 0)
            {
                LastSelectedDifficulty = 0;
            }

            DebtLevelChooser.Init(LastSelectedDifficulty);
            // The lucky paw overlay starts hidden each time this screen initializes.
            LuckyPawSelectionScreen.Show(false);
        }

        protected override void Update()
        {
            base.Update();
            // Next has no effect in any other game mode.
            if (NextButton.Clicked() && Runtime.ActiveSaveSettings.Mode == Gameplay.Difficulty.EGameMode.Normal)
            {
                Runtime.ActiveSaveSettings.DifficultyLevel = DebtLevelChooser.SelectedDebtLevel;
                LastSelectedDifficulty = DebtLevelChooser.SelectedDebtLevel;
                LuckyPawSelectionScreen.Show(true);
            }

        }

        protected override void BackButtonClicked()
        {
            // The level is also remembered on Back, so reopening the screen restores the chooser
            // without writing the level to the save.
            LastSelectedDifficulty = DebtLevelChooser.SelectedDebtLevel;
            base.BackButtonClicked();
        }
    }
}
