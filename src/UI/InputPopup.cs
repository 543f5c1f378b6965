/*
 * Runs a text prompt as a coroutine: the caller yields on ShowCoroutine and afterwards reads
 * InputText. The coroutine resets the state and waits until Update sets WasConfirmed, either from
 * the OK button with the field's text or from the close action. It then deactivates the popup a
 * frame later. On a gamepad, a button opens the platform text input, and confirmation is ignored
 * while that input is open.
 */
using System.Collections;
using Platforms;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public class InputPopup : MonoBehaviour
    {
        public ExposedButton OkButton;
        public TextMeshProUGUI Description;
        public TextMeshProUGUI OkButtonText;
        public TMP_InputField InputField;
        public ExposedButton OpenKeyboardButton;
        
        internal string InputText;
        internal bool WasConfirmed;

        public IEnumerator ShowCoroutine(string text, string okButtonText, string placeholderText)
        {
            gameObject.SetActive(true);
            OkButtonText.text = okButtonText;
            Description.text = text;
            WasConfirmed = false;
            InputField.text = "";
            // Only non-gamepad schemes focus the field directly; gamepad players open the platform
            // keyboard through the extra button.
            if (Platforms.Runtime.CurrentControlScheme != EControlScheme.Gamepad)
            {
                InputField.Select();
            }
            InputField.placeholder.GetComponent<TextMeshProUGUI>().text = placeholderText;

            while (WasConfirmed == false)
            {
                yield return true;
            }

            // The popup stays active for one more frame after confirmation before it is hidden.
            yield return true;
            gameObject.SetActive(false);
        }

        public void Update()
        {
            
            OpenKeyboardButton.gameObject.SetActive(Platforms.Runtime.CurrentControlScheme == EControlScheme.Gamepad);
            if (Platforms.Runtime.CurrentControlScheme == EControlScheme.Gamepad)
            {
                if (OpenKeyboardButton.Clicked())
                {
                    if (EventSystem.current != null)
                    {
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                    Platforms.Runtime.PlatformHandler.ShowGamepadTextInput(InputField, Description.text, true);
                }
            }

            // These checks are skipped after confirmation and while the platform text input is
            // open, so input meant for that keyboard does not confirm the popup.
            if (WasConfirmed == false && Platforms.Runtime.PlatformHandler.IsGamepadTextInputOpen() == false)
            {
                if (OkButton.Clicked())
                {
                    InputText =  InputField.text;
                    WasConfirmed = true;
                }

                // Releasing the close action cancels with empty text, yet still sets WasConfirmed;
                // an empty InputText is the only sign of a cancel.
                if (ReInput.players.GetPlayer(0).GetButtonUp(RewiredConsts.Action.UIClosePopup))
                {
                    InputText = "";
                    WasConfirmed = true;
                }
            }
        }
        
        public bool IsShown()
        {
            return gameObject.activeInHierarchy;
        }
    }
}
