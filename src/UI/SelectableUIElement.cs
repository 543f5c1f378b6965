/*
 * A Selectable that tracks whether it holds non-pointer selection and shows the ShowOnSelect
 * objects only then, refreshed each frame in play mode. Selection through a pointer event leaves
 * Selected false, so a mouse click does not show them but keyboard or gamepad selection does.
 * Subclasses read the protected Selected flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI {
    public class SelectableUIElement : Selectable {
        public List<GameObject> ShowOnSelect;

        protected bool Selected;

        public bool IsSelected()
        {
            return Selected;
        }

        protected virtual void Update() {
            if (Application.isPlaying) {
                UpdateButtonVisuals();
            }
        }

        private void UpdateButtonVisuals() {
            if (ShowOnSelect != null) {
                foreach (GameObject go in ShowOnSelect) {
                    go.SetActive(Selected);
                }
            }
        }


        protected override void OnEnable() {
            base.OnEnable();
            if (EventSystem.current != null) {
                // On enable the flag is taken from the event system's current selection. With no
                // event system it is false.
                Selected = EventSystem.current.currentSelectedGameObject == gameObject;
            } else {
                Selected = false;
            }
        }

        protected override void OnDisable() {
            base.OnDisable();
            Selected = false;
        }

        public override void OnSelect(BaseEventData eventData) {
            base.OnSelect(eventData);

            // Pointer-driven selection counts as not selected.
            if (eventData is PointerEventData) {
                Selected = false;
            } else {
                Selected = true;
            }
        }

        public override void OnDeselect(BaseEventData eventData) {
            base.OnDeselect(eventData);
            Selected = false;
        }
    }
}
