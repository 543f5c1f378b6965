/*
 * Menu screen where the player puts lucky paws into slots before starting a run. Init checks the
 * high scores of the active fighter: without a completed run the slots are locked and emptied. The
 * first Init gives every slot the same list of paws from fighters whose reward paw is set and not
 * locked, and links the slots left and right. Update remembers the last selected slot for
 * controller focus, and the start button saves the chosen paws to the active save settings and
 * loads the main scene.
 */
using Gameplay.Fighters.Settings;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Platforms;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UI
{
    public class LuckyPawSelectionScreen : MenuScreen
    {
        public ItemSelectionPopup ItemSelectionPopup;
        public ExposedButton StartButton;
        public List<ItemSelectionButton> LuckyPawSlots;
        public GameObject LockedOverlay;
        public GameObject PawDisplay;

        /// <summary>
        /// Lets the slot setup run only once per screen object; Awake resets it.
        /// </summary>
        private bool _isInitialized;

        private bool _pawsUnlocked;
        private int _lastSelectedSlot;

        public void Awake()
        {
            _isInitialized = false;
        }

        protected override void Init()
        {
            var highScores = Runtime.Progress.ProgressData.GetHighScores(Runtime.ActiveSaveSettings.Fighter);
            _pawsUnlocked = highScores.HasCompletedARun();
            LockedOverlay.SetActive(!_pawsUnlocked);
            PawDisplay.SetActive(_pawsUnlocked);

            // Slots start empty; their choices stay when the screen is shown again.
            if (!_isInitialized)
            {
                var obtainablePaws = Runtime.Configuration.Fighters.Where(i => i.RewardPaw != null && !i.RewardPaw.IsLocked).Select(i => i.RewardPaw.GenerateData(false)).ToList();
                _lastSelectedSlot = 0;
                if (LuckyPawSlots != null)
                {
                    for (int i = 0; i < LuckyPawSlots.Count; i++)
                    {
                        LuckyPawSlots[i].Init(
                            ItemSelectionPopup,
                            obtainablePaws,
                            null);
                    }
                    // Explicit left and right links form a chain with no wrap, so the first slot
                    // has no left target and the last no right target.
                    for (int i = 0; i < LuckyPawSlots.Count; i++)
                    {
                        var slot = LuckyPawSlots[i];
                        var nav = slot.navigation;
                        nav.mode = Navigation.Mode.Explicit;

                        if (i < LuckyPawSlots.Count - 1)
                            nav.selectOnRight = LuckyPawSlots[i + 1];

                        if (i > 0)
                            nav.selectOnLeft = LuckyPawSlots[i - 1];

                        slot.navigation = nav;
                    }
                }
            }
            // Locked paws empty every slot each time the screen is shown.
            if (!_pawsUnlocked)
            {
                if (LuckyPawSlots != null)
                {
                    for (int i = 0; i < LuckyPawSlots.Count; i++)
                    {
                        LuckyPawSlots[i].ClearItem();
                    }
                }   
            }
            
            _isInitialized = true;
        }

        /// <summary>
        /// Gives focus back to the last used slot for controller users once paws are unlocked.
        /// </summary>
        public void OnLayerSelected()
        {
            if (_pawsUnlocked && Runtime.CurrentControlScheme != EControlScheme.Mouse) 
                LuckyPawSlots[_lastSelectedSlot].Select();
        }

        protected override void Update()
        {
            // Skips all screen input while the popup is open, so back and start cannot fire behind
            // it.
            if (ItemSelectionPopup.IsShown())
            {
                return;
            }
            base.Update();

            for (int i = 0; i < LuckyPawSlots.Count; i++)
            {
                var slot = LuckyPawSlots[i];
                if (slot.IsSelected())
                {
                    _lastSelectedSlot = i;
                }
            }

            if (StartButton.Clicked())
            {
                // Always replaces the list, so a locked screen starts the run with no paws.
                Platforms.Runtime.ActiveSaveSettings.LuckyPaws = new List<PickupItemSetting>();
                if (LuckyPawSlots != null && _pawsUnlocked)
                {
                    foreach (ItemSelectionButton selector in LuckyPawSlots)
                    {
                        if (selector.SelectedItem != null)
                        {
                            Platforms.Runtime.ActiveSaveSettings.LuckyPaws.Add(selector.SelectedItem.Setting);
                        }
                    }   
                }
                SceneManager.LoadScene("MainScene");
            }
        }
    }
}
