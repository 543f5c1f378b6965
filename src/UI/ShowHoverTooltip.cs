/*
 * Shows the shared mouse tooltip with the translated title and description while the pointer is
 * over this object, and hides it on exit. _isHover records that this object opened the tooltip, so
 * disable or destroy hides it only in that case.
 */
using Platforms;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace UI {
    public class ShowHoverTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
        public TranslationTerm Title;
        public TranslationTerm Description;
        public bool DynamicWidth;

        private bool _isHover;

        public void OnEnable() {
            // Each enable starts with no open tooltip.
            _isHover = false;
        }

        public void OnDestroy() {
            if (_isHover) {
                Runtime.Instance.MouseToolTip.Hide();
            }
        }

        public void OnDisable() {
            if (_isHover) {
                Runtime.Instance.MouseToolTip.Hide();
            }
        }

        public void OnPointerEnter(PointerEventData eventData) {
            _isHover = true;
            Runtime.Instance.MouseToolTip.Show(Title.ToString(), Description.ToString(), dynamicWidth: DynamicWidth);
        }

        public void OnPointerExit(PointerEventData eventData) {
            _isHover = false;
            Runtime.Instance.MouseToolTip.Hide();
        }
    }
}
