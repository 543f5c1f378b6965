/*
 * Shows the end-of-run summary and lets the player either leave to the start scene or restart the
 * main scene. Show activates the object, and it starts the Init coroutine only when the screen was
 * hidden before. Init first settles item unlocks and closes the fight and floor statistic scopes,
 * may play a losing outro video, and then fills the labels, fighter portrait, stats list and a
 * merged item list. Update runs every frame while the screen is active, switching between the
 * inventory and stats tabs and handling the exit and restart buttons. Both exits register the run
 * with the progress data before loading their scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay;
using Gameplay.Items.Data;
using Gameplay.Statistics;
using Platforms;
using Platforms.Persistency;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace UI
{
    public class GameOverScreen : MonoBehaviour
    {
        public ExposedButton ExitToMenuButton;
        public ExposedButton RestartRunButton;
        public TextMeshProUGUI DebtLevelLabel;
        public TextMeshProUGUI FloorLabel;
        public TextMeshProUGUI TimeLabel;
        
        /// <summary>
        /// The active tab. Init resets it to Inventory each time the screen opens, and Update reads
        /// it to parent the tab buttons and switch the two lists on or off.
        /// </summary>
        private EGameOverScreenDisplay CurrentDisplay = EGameOverScreenDisplay.Inventory;
        public ExposedButton InventoryButton;
        public ExposedButton StatsButton;
        public RectTransform HighlightedButtonParent;
        public RectTransform HiddenButtonParent;

        public AnimatedCharacter FighterImage;
        public StatistcItemList StatList;
        public SimpleItemList ItemList;
        /// <summary>
        /// Show sets this before calling SetActive. When the object starts inactive, the Awake that
        /// activation triggers sees true and does not hide the screen again.
        /// </summary>
        private bool _show = false;
        private bool _introPlaying = false;
        public TextMeshProUGUI Title;

        public void Awake()
        {
            if (_show == false)
            {
                Hide();
            }
        }

        private void ExitButtonClicked()
        {
            Platforms.Runtime.Progress.ProgressData.RegisterRun();
            SceneManager.LoadScene("StartScene");
            // LoadScene takes effect at the next frame, so this unpause still runs after the scene
            // load has been requested.
            Game.Instance.IsPaused = false;
        }

        private void RestartRunButtonClicked()
        {
            Platforms.Runtime.Progress.ProgressData.RegisterRun();
            SceneManager.LoadScene("MainScene");
        }

        public void Show()
        {
            var previousShow = _show;
            _show = true;
            gameObject.SetActive(true);

            // Init only starts on a change from hidden to shown, so calling Show again while the
            // screen is shown does not restart it.
            if (previousShow == false)
            {
                StartCoroutine(Init());
            }
        }
        
        public void Update()
        {
            // Both buttons are reparented every frame, so the active tab's button sits under the
            // highlighted parent and the other button sits under the hidden one.
            StatsButton.gameObject.transform.SetParent(CurrentDisplay == EGameOverScreenDisplay.Stats ? HighlightedButtonParent : HiddenButtonParent);
            InventoryButton.gameObject.transform.SetParent(CurrentDisplay == EGameOverScreenDisplay.Inventory ? HighlightedButtonParent : HiddenButtonParent);

            // The category toggle action switches between the two tabs; a click on a tab button
            // later in the same frame wins over the toggle.
            if (ReInput.players.GetPlayer(0).GetButtonDown(RewiredConsts.Action.ToggleCompendiumCategories))
            {
                CurrentDisplay = CurrentDisplay == EGameOverScreenDisplay.Inventory ? EGameOverScreenDisplay.Stats : EGameOverScreenDisplay.Inventory;
            }
            
            if (StatsButton.Clicked())
            {
                CurrentDisplay = EGameOverScreenDisplay.Stats;
            }

            if (InventoryButton.Clicked())
            {
                CurrentDisplay = EGameOverScreenDisplay.Inventory;
            }

            StatList.gameObject.SetActive(CurrentDisplay == EGameOverScreenDisplay.Stats);
            ItemList.gameObject.SetActive(CurrentDisplay == EGameOverScreenDisplay.Inventory);

            if (ExitToMenuButton.Clicked())
            {
                ExitButtonClicked();
            }

            if (RestartRunButton.Clicked())
            {
                RestartRunButtonClicked();
            }
        }

        private IEnumerator Init()
        {
            CurrentDisplay = EGameOverScreenDisplay.Inventory;
            
            ForceUpdateUnlockStatus();

            // A floor number past the configured end floor marks a run that reached the champion
            // fight. Such a run skips the outro video and gets the won title.
            var championFight = Game.Instance.Data.MapData.Floor > Platforms.Runtime.Configuration.EndFloor;
            // The portrait stays hidden while any outro plays and is shown again once the video
            // has finished.
            FighterImage.gameObject.SetActive(false);
            if (!championFight && Game.Instance.Data.Fighter.Setting != Platforms.Runtime.Configuration.AchievementSetting.Granny)
            {
                var type = EVideoType.OutroLose;
                // The granny outro is chosen when the current map tile is a granny fight. A
                // fighter with the Granny setting gets no video at all.
                if (Game.Instance.Data.MapData.CurrentMapTile.RoomSetting.IsGrannyFight)
                    type = EVideoType.GrannyOutroLose;
                // Waits until the video ends; the labels below are only filled afterwards.
                yield return Game.Instance.VideoPlayer.PlayAndWait(type);
            }
            FighterImage.gameObject.SetActive(true);
            
            var fighter = Game.Instance.Data.Fighter;
            
            var runFloorsReached = Game.Instance.Data.Statistics.GetStat(EStatisticType.FloorReached, EStatisticScope.Run);
            FloorLabel.text = LocaHelper.GetTranslation("Game/Map/FloorNumber", ("Floornumber",runFloorsReached.ToCompactNumberString()));

            var runTime = Game.Instance.Data.RunTime;
            TimeLabel.text = TimeFormatter(runTime);

            if (Game.Instance.Data.GameMode == Gameplay.Difficulty.EGameMode.Normal)
            {
                DebtLevelLabel.text = LocaHelper.GetTranslation("MainScene/DebtLevelLabel", ("Level", Game.Instance.Data.DifficultyLevel.ToCompactNumberString()));
            }
            else
            {
                DebtLevelLabel.text = LocaHelper.GetTranslation("StartScene/CharacterSelectionScreen/DailyChallenge");
            }

            StatList.Init();
            FighterImage.Init(fighter.Setting, fighter.CurrentSkin, fighter.CurrentSkin.IdleAnimation);

            if (championFight)
            {
                Title.text = LocaHelper.GetTranslation("MainScene/GameOverScreen/TitleWon");
            }
            else
            {
                Title.text = LocaHelper.GetTranslation("MainScene/GameOverScreen/Title");
            }
            
            
            //Collecting the items in one list
            var perkDictionary = new Dictionary<PickupItemData, int>();
            // Each perk is keyed by itself with its PerkCount. Dictionary.Add throws if the same
            // perk object is listed twice.
            foreach (var perk in Game.Instance.Data.Perks)
            {
                perkDictionary.Add(perk, perk.PerkCount);
            }
            
            foreach (var item in Game.Instance.Data.Items)
            {
                // The search covers perks and also items added earlier. For example, a perk with
                // PerkCount 2 plus two items similar to it ends as one entry with count 4.
                var existingItem = perkDictionary.Keys.FirstOrDefault(k=>k.IsSimilarTo(item));
                //If there already is an item of this type, we don't add a seperate entry, but increment the count of this one
                if (existingItem != null)
                {
                    perkDictionary[existingItem]++;
                }
                else
                {
                    perkDictionary.Add(item, 1);
                }
            }
            
            ItemList.Init(perkDictionary);
        }
        
        
        /// <summary>
        /// Hours use TotalHours so runs over a day keep counting hours; only whole hours are shown,
        /// so 5400 s gives "1h 30m 0s".
        /// </summary>
        private string TimeFormatter(double value)
        {
            var timeSpan = TimeSpan.FromSeconds(value);
            // Minutes and Seconds are the 0 to 59 parts and fractions are dropped, so 90061.7 s
            // gives "25h 1m 1s".
            return Math.Floor(timeSpan.TotalHours) + "h " + timeSpan.Minutes + "m " + timeSpan.Seconds + "s";
        }

        private void ForceUpdateUnlockStatus()
        {
            // Each runtime unlock whose item is still locked and whose condition holds for the
            // current game data is unlocked in the saved progress and flagged as freshly unlocked.
            foreach (var unlock in Platforms.Runtime.Configuration.ItemUnlockSettings.RuntimeUnlocks)
            {
                if (unlock.Item.IsLocked && unlock.Condition.Check(Game.Instance.Data))
                {
                    Platforms.Runtime.Progress.ProgressData.UnlockItem(unlock.Item);
                    unlock.FreshlyUnlocked = true;
                }
            }
            // The fight and floor scopes are ended after the unlock checks and before Init reads
            // the run-scoped floor statistic.
            Game.Instance.Data.Statistics.EndScope(EStatisticScope.Fight);
            Game.Instance.Data.Statistics.EndScope(EStatisticScope.Floor);
        }

        public void Hide()
        {
            _show = false;
            gameObject.SetActive(false);
        }
        
        public bool IsShown()
        {
            // Uses activeInHierarchy, so this returns false when a parent is inactive, even if
            // Show was called.
            return gameObject.activeInHierarchy;
        }
    }
}
