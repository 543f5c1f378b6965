/*
 * Owns the live PersistentGameData and hands it to the platform handler, which does the actual
 * loading and saving. Init must run first: it loads a saved profile or creates a fresh one, runs
 * PostLoad on either, then saves at once. CheckUnlocksOnStart is a coroutine that later backfills
 * encounter counts and grants fighter rewards.
 */
using System.Collections;
using Gameplay;
using Gameplay.Enemies.Settings;
using Gameplay.Fighters.Settings;
using Gameplay.Items.Settings;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Platforms.Persistency
{
    [HideReferenceObjectPicker]
    public class PersistentProgress
    {
        public PersistentGameData ProgressData;

        public void Init()
        {
            LoadProgress();
            SaveProgress();
        }
        
        public void SaveProgress()
        {
            Runtime.PlatformHandler.SaveProgress(this.ProgressData);
        }

        /// <summary>
        /// Yields once per configured fighter, spreading the work over frames. Unlocked fighters
        /// and their unlocked reward paws get an encounter count of 1 if they have none. A fighter
        /// with any floor record above EndFloor gets its reward paw and reward items unlocked, and
        /// UnlockItem notifies and saves only for items not unlocked before.
        /// </summary>
        public IEnumerator CheckUnlocksOnStart()
        {
            foreach (FighterSetting fighter in Runtime.Configuration.Fighters)
            {
                // Fighter
                if (!fighter.IsLocked)
                {
                    if (ProgressData.GetEncounters(fighter) <= 0)
                    {
                        ProgressData.IncreaseEncounterCount(fighter);
                    }

                    if (fighter.RewardPaw != null && !fighter.RewardPaw.IsLocked)
                    {
                        if (ProgressData.GetEncounters(fighter.RewardPaw) <= 0)
                        {
                            ProgressData.IncreaseEncounterCount(fighter.RewardPaw);
                        }
                    }
                }
                    
                var highScores = Runtime.Progress.ProgressData.GetHighScores(fighter);
                if (highScores != null)
                {
                    bool wasWon = false;
                    foreach (var fighterHighScoreData in highScores.FloorRecords)
                    {
                        if (fighterHighScoreData.MaxFloor > Runtime.Configuration.EndFloor)
                        {
                            wasWon = true;
                            break;
                        }
                    }

                    if (wasWon)
                    {
                        if (fighter.RewardPaw != null)
                        {
                            ProgressData.UnlockItem(fighter.RewardPaw);
                        }

                        if (fighter.RewardItems != null)
                        {
                            foreach (PickupItemSetting item in fighter.RewardItems)
                            {
                                ProgressData.UnlockItem(item);
                            }
                        }
                    }
                }

                yield return true;
            }
        }

        /// <summary>
        /// PostLoad runs for both loaded and new profiles, so both go through the same derivation.
        /// </summary>
        private void LoadProgress()
        {
            PersistentGameData loadedData = Runtime.PlatformHandler.LoadProgress();

            if (loadedData != null)
            {
                // A saved profile means the first start is over; Init saves the cleared flag.
                loadedData.NewsData.IsFirstAppStart = false;
                this.ProgressData = loadedData;
            }
            else
            {
                this.ProgressData = new PersistentGameData();
                this.ProgressData.Init();
            }

            this.ProgressData.PostLoad();
        }
    }
    
    /// <summary>
    /// Maps a character id to the skin id chosen for it.
    /// </summary>
    [System.Serializable]
    public class SelectedSkinData 
    {
        public string CharacterID;
        public string SkinID;
    }
}
