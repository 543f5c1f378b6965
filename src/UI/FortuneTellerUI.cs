/*
 * Drives the fortune-teller room. Init shows the panel, opens the token choice if it has not been
 * decided, removes leftovers from a previous visit and deals a shuffled list of fortune cards.
 * While the choice panel is active Update does nothing; after that it mirrors the selection
 * group's item into a large display and handles Take and Finish. Take spawns a physical reward for
 * the selected card and ends the visit two seconds later, while Finish or LeaveRoom end it at
 * once. Callers yield on ShowAndWait until the finished flag is set, and CleanUp destroys the
 * spawned reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Platforms;
using Utils;

namespace UI
{
    using UnityEngine;
    
    public class FortuneTellerUI : MonoBehaviour
    {
        public FortuneTellerChoiceUI ChoiceUI;
        public ExposedButton FinishButton;
        public ExposedButton TakeButton;
        public ItemDeckDisplay FortuneCardList;
        public ItemSelectionGroup SelectionGroup;
        public BigItemDisplay ItemDisplay;
        public PhysicalRewardItem RewardItemDisplay;
        public Transform RewardItemSpawnPoint;
        
        /// <summary>
        /// The flag that ShowAndWait polls. LeaveRoom, Finish and the reward coroutine set it.
        /// </summary>
        private bool _finished;
        private int _pickCount;
        internal List<PickupItemData> AvailableFortuneCards;
        private bool _isInitialized;
        internal PickupItemData SelectedItem;
        internal PickupItemData BoughtItem;
        private bool _hasSpawnedReward;
        private PhysicalRewardItem _spawnedItem;
        
        public void Init()
        {
            gameObject.SetActive(true);
            
            if (!Game.Instance.Data.MadeFortuneTokenDecision)
            {
                ChoiceUI.gameObject.SetActive(true);
                ChoiceUI.Init(this);
            }
            else
            {
                ChoiceUI.gameObject.SetActive(false);
            }

            _finished = false;
            BoughtItem = null;
            // Destroys a reward left over from an earlier visit.
            if (_spawnedItem != null)
            {
                Destroy(_spawnedItem.gameObject);
                _spawnedItem = null;
            }

            SelectedItem = null;
            InitItems();
            _hasSpawnedReward = false;
            _isInitialized = true;
        }

        public void LeaveRoom()
        {
            _finished = true;
        }
        
        /// <summary>
        /// Resets _finished before waiting, so a flag set before this call is ignored. It then
        /// yields once per frame until the flag is set.
        /// </summary>
        public IEnumerator ShowAndWait()
        {
            _finished = false;
            while (!_finished)
            {
                yield return true;
            }
        }

        public void Update()
        {
            if (!_isInitialized)
            {
                return;
            }
            // Nothing else runs until the choice panel deactivates itself.
            if (ChoiceUI.gameObject.activeSelf)
            {
                return;
            }
            if (Runtime.CurrentControlScheme != EControlScheme.Mouse)
            {
                // Keeps the card list selected for keyboard and gamepad navigation.
                FortuneCardList.IsSelected = true;
            }

            if (SelectionGroup.SelectedItem != null)
            {
                SelectedItem = SelectionGroup.SelectedItem.Item;
                ItemDisplay.Show(true);
                // The display is reinitialized every frame from the current selection.
                ItemDisplay.Init(SelectedItem, false, false, false);
            }
            else
            {
                SelectedItem = null;
                ItemDisplay.Show(false);
            }

            // After a take, BoughtItem keeps this button interactable, but the _hasSpawnedReward
            // guard in SpawnReward stops a second reward.
            TakeButton.interactable = BoughtItem != null || (SelectedItem != null && !_hasSpawnedReward);
            // Once a reward spawns, Finish is disabled, so only the reward coroutine ends the
            // visit.
            FinishButton.interactable = !_hasSpawnedReward;
            
            if (TakeButton.Clicked())
            {
                BoughtItem = SelectedItem;
                TakeButton.interactable = false;
                StartCoroutine(SpawnReward());
            }
            
            if (FinishButton.Clicked())
            {
                FinishButtonClicked();
            }
        }

        private IEnumerator SpawnReward()
        {
            // This guard makes repeated Take clicks spawn at most one reward.
            if (!_hasSpawnedReward)
            {
                AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.SlotMachineSmallPriceSound, default(Vector3));
                _hasSpawnedReward = true;
                _spawnedItem = Instantiate(RewardItemDisplay, RewardItemSpawnPoint);
                _spawnedItem.transform.position = RewardItemSpawnPoint.position;
                _spawnedItem.Init(Runtime.Instance.MouseToolTip, this, SelectedItem);
                // WaitForSeconds uses scaled time, so this delay stretches or stalls with
                // Time.timeScale.
                yield return new WaitForSeconds(2f);
                _finished = true;
            }
        }
        
        private void InitItems()
        {
            // Offers only fortune-card items that are not flagged DontDrop, each as freshly
            // generated data.
            AvailableFortuneCards = Runtime.Configuration.Items.Where(i => i.Type == EPickupItemType.FortuneCard && !i.DontDrop)
                .Select(i => i.GenerateData()).ToList();
            // An unseeded Random gives a new order on each visit.
            ArrayUtils.Shuffle(AvailableFortuneCards, new System.Random());
                
            FortuneCardList.Init(AvailableFortuneCards);
        }

        public void CleanUp()
        {
            _isInitialized = false;
            SelectedItem = null;
            BoughtItem = null;
            if (_spawnedItem != null)
            {
                Destroy(_spawnedItem.gameObject);
                _spawnedItem = null;
            }
        }

        /// <summary>
        /// Disabling stops Update until Init runs again.
        /// </summary>
        public void OnDisable()
        {
            _isInitialized = false;
        }

        private void FinishButtonClicked()
        {
            _finished = true;
        }
    }
}
