/*
 * Save-slot menu. Init rebuilds buttons for slots 1 to 3, loading each existing save into a
 * GameData for its summary, and links the buttons with left/right navigation. Each slot calls back
 * into ProceedToCharacterSelection when empty or into LoadSave when filled. OnLayerSelected
 * records whether a non-mouse scheme is active, and Init reuses that flag to select the first
 * slot.
 */
using System.Collections.Generic;
using System.Linq;
using Gameplay;
using Platforms;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Utils;

namespace UI {
    public class SelectSaveSlotScreen : MenuScreen {
        [FormerlySerializedAs("StartGameScreen")]
        public CharacterSelectionScreen CharacterSelectionScreen;
        public SaveSlotDisplay SlotPrefab;
        public RectTransform SlotContainer;
        
        /// <summary>
        /// Init rebuilds this list in slot order, so index i holds slot i + 1.
        /// </summary>
        private List<SaveSlotDisplay> _saveSlots = new();
        private bool _shouldSelect;


        protected override void Init() {
            SlotContainer.DestroyAllChildren();
            _saveSlots = new List<SaveSlotDisplay>();
            for (int i = 0; i < 3; i++) {
                int slot = i + 1;
                if (!Runtime.PlatformHandler.HasSave(slot)) {
                    // Create Empty Save
                    var saveSlot = Instantiate(SlotPrefab, SlotContainer);
                    saveSlot.Init(this, slot, null);
                    _saveSlots.Add(saveSlot);
                } else {
                    // Create Existing Save
                    var saveSlot = Instantiate(SlotPrefab, SlotContainer);
                    GameData data = new GameData();
                    // A save that throws while loading is logged and deleted. Its slot is then
                    // shown as empty instead of the whole screen failing.
                    try {
                        Runtime.PlatformHandler.LoadGame(slot, data);
                    } catch (System.Exception e) {
                        Debug.LogException(e);
                        Runtime.PlatformHandler.DeleteSave(slot);
                        data = null;
                    }
                    saveSlot.Init(this, slot, data);
                    _saveSlots.Add(saveSlot);
                }
            }

            for (int i = 0; i < _saveSlots.Count; i++) {
                SaveSlotDisplay display = _saveSlots[i];
                var navigation = display.navigation;
                navigation.mode = UnityEngine.UI.Navigation.Mode.Explicit;
                // Navigation is explicit and does not wrap: right stops at the last slot and left
                // at the first. Up and down keep the prefab's values.
                if (i < _saveSlots.Count - 1) {
                    navigation.selectOnRight = _saveSlots[i + 1];
                }
                if (i > 0) {
                    navigation.selectOnLeft = _saveSlots[i - 1];
                }
                display.navigation = navigation;
            }

            // The flag comes from the last OnLayerSelected, so after a rebuild the selection
            // follows the control scheme recorded then.
            if (_shouldSelect) {
                var start = _saveSlots.FirstOrDefault();
                if (start != null) {
                    start.Select();
                }
            }
        }
        
        public void OnLayerSelected() {
            _shouldSelect = Runtime.CurrentControlScheme != EControlScheme.Mouse;
            if (_shouldSelect) {
                var start = _saveSlots.FirstOrDefault();
                if (start != null) {
                    start.Select();
                }
            }
        }

        public void ProceedToCharacterSelection(int slot) {
            CharacterSelectionScreen.InitFromSaveSlot(slot);
        }
        
        public void LoadSave(int slot) {
            // Replaces any active save settings with ones that name only this slot before
            // switching to the main scene.
            Runtime.ActiveSaveSettings = new SaveSettings() {
                SaveSlot = slot,
            };
            SceneManager.LoadScene("MainScene");
        }

        protected override void BackButtonClicked() {
            base.BackButtonClicked();
            // Leaving the screen clears the active save settings.
            Runtime.ActiveSaveSettings = null;
        }
    }
}
