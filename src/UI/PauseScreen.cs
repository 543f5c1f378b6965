/*
 * Drives the pause overlay by polling its buttons and input every frame in Update and routing them
 * to the options menu, compendium, restart, exit or resume. The overlay is shown and hidden by
 * activating its GameObject, so OnEnable hides the tooltip and closes the options menu each time
 * it opens. While the compendium is open every button is disabled. Resuming by input is checked
 * only when neither the options menu nor the compendium is shown.
 */
using Gameplay;
using Platforms;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    public class PauseScreen : MonoBehaviour
    {
        public ExposedButton OptionsButton;
        public ExposedButton CompendiumButton;
        public ExposedButton ResumeButton;
        public ExposedButton RestartRun;

        public OptionsMenu OptionsMenu;

        public CompendiumScreen Compendium;

        public ExposedButton ExitToMainMenuButton;

        public void OnEnable()
        {
            Runtime.Instance.MouseToolTip.Hide();
            this.OptionsMenu.Show(false);
        }

        private bool _wasPaused = false;
        public void Update()
        {
            // The buttons are re-evaluated every frame, so they become interactable again as soon
            // as the compendium closes.
            OptionsButton.interactable = !Compendium.IsShown();
            CompendiumButton.interactable = !Compendium.IsShown();
            ExitToMainMenuButton.interactable = !Compendium.IsShown();
            RestartRun.interactable = !Compendium.IsShown();
            ExitToMainMenuButton.interactable = !Compendium.IsShown();
            ResumeButton.interactable = !Compendium.IsShown();

            if(OptionsButton.Clicked())
            {
                OptionsMenu.Show(true);
            }

            if (CompendiumButton.Clicked())
            {
                Compendium.Show(true);
            }

            if (ExitToMainMenuButton.Clicked())
            {
                ExitButtonClicked();
            }

            if (RestartRun.Clicked())
            {
                StartCoroutine(RestartRunButtonClicked());
            }

            if (!OptionsMenu.IsShown() && !Compendium.IsShown())
            {
                Rewired.Player pl = Rewired.ReInput.players.GetPlayer(0);
                // Cancel resumes only under the gamepad scheme, while the pause action resumes
                // under any scheme. Both fire when the button is released.
                if(Platforms.Runtime.CurrentControlScheme == Platforms.EControlScheme.Gamepad && pl.GetButtonUp(RewiredConsts.Action.UICancel))
                {
                    ResumeButtonClicked();
                }
                if (pl.GetButtonUp(RewiredConsts.Action.OpenPauseMenu))
                {
                    ResumeButtonClicked();
                }
            }

            if (ResumeButton.Clicked())
            {
                ResumeButtonClicked();
            }
        }

        private IEnumerator RestartRunButtonClicked()
        {
            // The guard stops a second click from stacking another popup. Declining leaves the run
            // untouched, and confirming deletes the save before MainScene is reloaded.
            if (!Runtime.Instance.ConfirmationPopup.IsShown())
            {
                yield return Runtime.Instance.ConfirmationPopup.ShowCoroutine(Utils.LocaHelper.GetTranslation("MainScene/PopupDialog/RestartConfirmation"), Utils.LocaHelper.GetTranslation("Buttons/Yes"), Utils.LocaHelper.GetTranslation("Buttons/No"));
                if (Runtime.Instance.ConfirmationPopup.WasConfirmed)
                {
                    Platforms.Runtime.DeleteCurrentSave();
                    UnityEngine.SceneManagement.SceneManager.LoadScene("MainScene");
                }
            }
        }
        private void ExitButtonClicked()
        {
            // Progress is saved only while the map is showing, but the run is registered either
            // way.
            if (Game.Instance.MapUI.IsShown())
                Game.Instance.SaveGame();

            // finish the run
            Runtime.Progress.ProgressData.RegisterRun();
            UnityEngine.SceneManagement.SceneManager.LoadScene("StartScene");
            // LoadScene completes on a later frame, so the pause flag is still cleared here.
            Game.Instance.IsPaused = false;
        }

        private void ResumeButtonClicked()
        {
            Show(false);
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        public bool IsShown()
        {
            // activeInHierarchy also reports false when a parent object is inactive, even if this
            // object itself is set active.
            return gameObject.activeInHierarchy;
        }
    }
}
