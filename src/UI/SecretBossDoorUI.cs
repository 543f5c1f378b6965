/*
 * Secret door dialog. Init activates it, shows each SecretDoorItem perk the player holds, and
 * allows entering only with three or more. ShowAndWait waits until Update sees the enter or leave
 * button. Entering sets EnterBossRoom for the caller, unlocks an achievement and consumes the door
 * items, and CleanUp resets the state afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Platforms.Achievements;
using UnityEngine;

namespace UI {
    public class SecretBossDoorUI : MonoBehaviour {
        public ExposedButton EnterDoorButton;
        public ExposedButton LeaveButton;
        public ItemDisplay[] ItemDisplays;

        /// <summary>
        /// The caller reads this after ShowAndWait ends. Init and CleanUp reset it.
        /// </summary>
        internal bool EnterBossRoom;

        private bool _finished;
        /// <summary>
        /// Keeps Update from reading buttons before Init, or after CleanUp or a disable.
        /// </summary>
        private bool _isInitialized;
        private bool _openDoor;

        public void Init() {
            gameObject.SetActive(true);
            EnterBossRoom = false;
            _finished = false;
            _isInitialized = true;

            List<PickupItemData> pickedDoorItems = Game.Instance.Data.Perks.Where(p => p.Setting.Type == EPickupItemType.SecretDoorItem).ToList();
            
            _openDoor = pickedDoorItems.Count >= 3;

            // All slots are hidden first, so items from an earlier showing do not remain.
            foreach (var itemDisplay in ItemDisplays) {
                itemDisplay.gameObject.SetActive(false);
            }
            
            // Items fill slots in perk order. This requires at least as many ItemDisplays as door
            // items held.
            for (int i = 0; i < pickedDoorItems.Count; i++) {
                PickupItemData item = pickedDoorItems[i];
                var itemDisplay = ItemDisplays[i];
                itemDisplay.gameObject.SetActive(true);
                itemDisplay.Init(null, item, Platforms.Runtime.Instance.MouseToolTip);
            }
        }
        
        public IEnumerator ShowAndWait() {
            _finished = false;
            while (!_finished) {
                yield return true;
            }
        }

        public void Update() {
            if (!_isInitialized) return;
            LeaveButton.interactable = true;
            EnterDoorButton.interactable = _openDoor;
            if (EnterDoorButton.Clicked(true, true)) {
                EnterBossRoom = true;
                AchievementSystem.UnlockAchievement(EAchievement.OpenSecretDoor);

                // Every door item is removed, not just three.
                Game.Instance.Data.Perks.RemoveAll(p => p.Setting.Type == EPickupItemType.SecretDoorItem);
                Game.Instance.Data.HasEnteredSecretRoom = true;
                
                _finished = true;
            }
            if (LeaveButton.Clicked(true, true)) {
                _finished = true;
            }
        }

        public void CleanUp() {
            _isInitialized = false;
            EnterBossRoom = false;
        }

        public void OnDisable() {
            _isInitialized = false;
        }
    }
}
