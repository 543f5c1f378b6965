/*
 * Popup that appears at most once while the program runs: Show(true) activates it only the first
 * time, because the static _hasShown flag is shared across instances, and hides it on every later
 * call. In Update the start button hides it and the other button opens an external web page in the
 * browser.
 */
using TMPro;
using UnityEngine;
using Utils;

namespace UI
{
    public class WelcomePopup : MonoBehaviour
    {
        public ExposedButton StartButton;
        public ExposedButton DiscordButton;
        private static bool _hasShown = false;
        
        public void Show(bool show)
        {
            if (show)
            {
                if (_hasShown)
                {
                    gameObject.SetActive(false);
                    return;
                }
                _hasShown = true;
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void Update()
        {
            if (StartButton.Clicked())
            {
                gameObject.SetActive(false);
            }
            if (DiscordButton.Clicked())
            {
                Application.OpenURL("https://discord.gg/exampleinvite");
            }
        }

        public bool IsShown()
        {
            // Uses activeInHierarchy, so it reports false while a parent object is inactive.
            return gameObject.activeInHierarchy;
        }
    }
}
