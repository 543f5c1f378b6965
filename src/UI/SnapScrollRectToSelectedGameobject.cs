/*
 * Each frame, for keyboard or gamepad navigation, scrolls a ScrollRect to the selected UI object
 * through FocusOnItem. With the mouse scheme, no event system or no selection, it does nothing.
 */
using Platforms;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace UI {
    public class SnapScrollRectToSelectedGameobject : MonoBehaviour {
        public ScrollRect ScrollView;

        public void Update() {
            if (EventSystem.current != null
                && Runtime.CurrentControlScheme != EControlScheme.Mouse
                && EventSystem.current.currentSelectedGameObject != null) {
                var selectedRect = EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>();
                // A selected object without a RectTransform is ignored.
                if (selectedRect != null) {
                    ScrollView.FocusOnItem(selectedRect);
                }
            }
        }
    }
}
