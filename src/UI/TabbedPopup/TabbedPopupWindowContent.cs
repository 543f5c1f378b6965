/*
 * Base for popup tab content, shown or hidden by toggling its GameObject's active state.
 */
using UnityEngine;

namespace UI.TabbedPopup
{
    public abstract class TabbedPopupWindowContent : MonoBehaviour
    {
        public Sprite Sprite;

        public void Show( bool show )
        {
            gameObject.SetActive( show );
        }

        public bool IsShown()
        {
            // False while any parent is inactive, even after Show(true).
            return gameObject.activeInHierarchy;
        }

        public abstract bool HasFinished();

        public virtual void OnLayerSelected() { }
    }
}
