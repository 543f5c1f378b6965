/*
 * Shows a modal prompt with caller-supplied description and button labels, and lets a caller wait
 * on it as a coroutine. ShowCoroutine clears HasDecided and WasConfirmed, then yields every frame
 * until Update sees a click on either button and sets HasDecided. The caller reads WasConfirmed
 * after the coroutine ends.
 */
using System.Collections;
using UnityEngine;
using TMPro;

namespace UI
{
    public class ConfirmationPopup : MonoBehaviour
    {
        public ExposedButton OkButton;

        public ExposedButton CancelButton;

        public TextMeshProUGUI Description;


        public TextMeshProUGUI OkButtonText;

        public TextMeshProUGUI CancelButtonText;

        internal bool HasDecided;

        internal bool WasConfirmed;


        public IEnumerator ShowCoroutine(string text, string okButtonText, string cancelButtonText)
        {
            gameObject.SetActive(true);
            OkButtonText.text = okButtonText;
            CancelButtonText.text = cancelButtonText;
            Description.text = text;

            HasDecided = false;

            WasConfirmed = false;

            // Update sets HasDecided. Until it does, this loop resumes once per frame.
            while (!HasDecided)
            {
                yield return true;
            }
            
            gameObject.SetActive(false);
        }

        public void Update()
        {
            // Once a decision is made, the popup also hides itself here, even if no coroutine is
            // waiting.
            if (HasDecided)
            {
                gameObject.SetActive(false);
                return;
            }

            if (OkButton.Clicked())
            {
                WasConfirmed = true;
                HasDecided = true;
            }

            // Cancel is checked after OK, so if both report a click in the same frame, the result
            // is not confirmed.
            if (CancelButton.Clicked())
            {
                WasConfirmed = false;
                HasDecided = true;
            }
        }

        /// <summary>
        /// Uses activeInHierarchy, so this is also false while any parent object is inactive.
        /// </summary>
        public bool IsShown()
        {
            return gameObject.activeInHierarchy;
        }
    }
}
