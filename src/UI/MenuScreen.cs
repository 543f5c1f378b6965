/*
 * Base for menu screens: Show turns the object on or off and runs Init each time it is shown, and
 * Update closes the screen through BackButtonClicked when back is pressed while no input popup is
 * open.
 */
using static Platforms.Runtime;
using UnityEngine;

namespace UI
{
    public class MenuScreen : MonoBehaviour
    {
        public ExposedButton BackButton;

        protected virtual void Update()
        {
            if (IsShown() && BackButton.Clicked() && !Instance.InputPopup.IsShown())
            {
                BackButtonClicked();
            }
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
            if (show)
            {
                Init();
            }
        }

        /// <summary>
        /// Runs on every Show(true), not only the first one.
        /// </summary>
        protected virtual void Init() { }

        protected virtual void BackButtonClicked()
        {
            Show(false);
        }

        public bool IsShown()
        {
            return gameObject.activeInHierarchy;
        }
    }
}
