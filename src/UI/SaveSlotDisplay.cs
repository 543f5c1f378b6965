/*
 * A save-slot button that shows either an empty placeholder or the save's summary, plus a delete
 * button. Each LateUpdate it refreshes visibility, then handles delete and then activation.
 * Activating an empty slot asks the parent screen to start character selection, and a filled one
 * asks it to load the save. A delete marks the slot empty locally, so a later activation on the
 * same screen goes to character selection.
 */
using Gameplay;
using Platforms;
using TMPro;
using UnityEngine;
using Utils;

namespace UI {
    public class SaveSlotDisplay : ExposedButton {
        public SaveInformationDisplay SaveInfoDisplay;
        public ExposedButton DeleteButton;
        public RectTransform EmptyDisplay;
        public TextMeshProUGUI EmptyLabel;

        /// <summary>
        /// Null data at Init means empty. The flag turns true after a delete and never turns back.
        /// </summary>
        private bool _isEmpty;
        private int _slot;
        private SelectSaveSlotScreen _parent;

        public void Init(SelectSaveSlotScreen parentScreen, int slot, GameData data) {
            _slot = slot;
            _parent = parentScreen;
            _isEmpty = data == null;
            
            EmptyLabel.text = LocaHelper.GetTranslation("StartMenu/SaveSlot",
                ("Slotnumber", slot.ToString()));

            if (data != null) {
                SaveInfoDisplay.Init(data);
            }
            
            UpdateVisibility();
        }

        private void UpdateVisibility() {
            EmptyDisplay.gameObject.SetActive(_isEmpty);
            SaveInfoDisplay.gameObject.SetActive(!_isEmpty);
            // On gamepad the delete button shows only on the selected filled slot. With any other
            // scheme it shows on every filled slot.
            DeleteButton.gameObject.SetActive(
                !_isEmpty && (
                    Runtime.CurrentControlScheme != EControlScheme.Gamepad ||
                    Selected
                )
            );
        }

        public void LateUpdate() {
            if (!Application.isPlaying) return;
            UpdateVisibility();
            
            // Delete is handled before activation, so if both fire in one frame, the activation
            // below already treats the slot as empty.
            if ((Selected && DeleteButton.ActionTriggered) || DeleteButton.Clicked(useEvent: true)) {
                Runtime.PlatformHandler.DeleteSave(_slot);
                _isEmpty = true;
                UpdateVisibility();
            }
            if ((Selected && ActionTriggered) || Clicked(useEvent: true)) {
                if (_isEmpty) {
                    _parent.ProceedToCharacterSelection(_slot);
                } else {
                    _parent.LoadSave(_slot);
                }
            }
        }
    }
}
