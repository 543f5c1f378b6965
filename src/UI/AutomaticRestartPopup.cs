/*
 * Counts down ten seconds with the game paused, then returns to the start scene unless the player
 * cancels. Show toggles both Game.Instance.IsPaused and the popup. At zero, Update saves the game
 * if the map is shown, registers the run and loads StartScene.
 */
using Gameplay;
using static Platforms.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI
{
    public class AutomaticRestartPopup : MonoBehaviour
    {
        public TextMeshProUGUI Text;
        public ExposedButton CancelButton;

        private float _countDown;

        public void Show(bool show)
        {
            if (show)
            {
                Game.Instance.IsPaused = true;
                
                gameObject.SetActive(true);
                _countDown = 10f;
            }
            else
            {
                Game.Instance.IsPaused = false;
                
                gameObject.SetActive(false);
            }
        }

        public void Update()
        {
            // "F0" rounds to whole seconds, so 9.6 seconds remaining displays as 10.
            Text.text = "Automatic restart in: " + _countDown.ToString("F0") + " seconds.";

            if (_countDown > 0)
            {
                // Unscaled time lets the countdown run whatever Time.timeScale is.
                _countDown -= Time.unscaledDeltaTime;
                if (CancelButton.Clicked(true, true))
                {
                    Show(false);
                    return;
                }
            }
            else
            {
                if (Game.Instance.MapUI.IsShown())
                {
                    Game.Instance.SaveGame();
                }
                
                ProgressData.RegisterRun();
                
                SceneManager.LoadScene("StartScene");
                Game.Instance.IsPaused = false;
            }
        }

        public bool IsShown()
        {
            return gameObject.activeInHierarchy;
        }
    }
}
