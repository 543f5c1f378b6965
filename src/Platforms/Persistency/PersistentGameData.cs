/*
 * Holds the player's serialized save profile and the rules that change it: unlocked items and
 * shiny enemies, per-fighter floor records, daily challenge highscores, encounter counts, chosen
 * skins, the slot jackpot and the HareLeQuinn key. A fresh profile is set up by Init, while any
 * profile must then pass through PostLoad. PostLoad rebuilds derived values and copies the saved
 * unlock list onto the configuration's item lock flags. During play, RegisterRun and UnlockItem
 * record results and call Runtime.Progress.SaveProgress. Profile and shared configuration are kept
 * in step: unlocking or removing an item flips its IsLocked flag as well as the GUID list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gameplay;
using Gameplay.Difficulty;
using Gameplay.Enemies.Settings;
using Gameplay.Fighters.Settings;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Platforms.Achievements;
using Sirenix.OdinInspector;
using UnityEngine;
using Utils;

namespace Platforms.Persistency
{
    [Serializable]
    public class PersistentGameData
    {
        [FoldoutGroup("NewsItem")]
        public PersistentNewsData NewsData;
        /// <summary>
        /// Value that Init and PostLoad write into Version, so a loaded profile is labelled current
        /// once PostLoad has migrated it.
        /// </summary>
        public readonly int CurrentVersion = 2;
        public int Version;
        public List<string> UnlockedItemsGUIDs = new List<string>();
        public List<string> UnlockedShinyEnemies = new List<string>();
        /// <summary>
        /// One entry per object PersistentId with how often it was seen; IncreaseEncounterCount
        /// adds or bumps entries.
        /// </summary>
        public List<EncounteredObjectData> EncounteredObjects = new List<EncounteredObjectData>();

        /// <summary>
        /// One FighterHighScoreData per fighter PersistentId; PostLoad scans the runs inside each
        /// one to recompute the unlocked difficulty.
        /// </summary>
        public List<FighterHighScoreData> FloorRecords = new List<FighterHighScoreData>();
        /// <summary>
        /// Maps a character id to its chosen skin id; SetDefaultSkin keeps at most one entry per
        /// character.
        /// </summary>
        public List<SelectedSkinData> PreSelectedSkins = new List<SelectedSkinData>();
        /// <summary>
        /// Highest difficulty level the player may pick; RegisterRun and the PostLoad rescan only
        /// ever raise it.
        /// </summary>
        public int UnlockedDifficultyLevel;

        /// <summary>
        /// PostLoad rebuilds this from LastDailyChallengeTimeTicks and ignores whatever value it
        /// held, so after a load the ticks field is the one that counts.
        /// </summary>
        public DateTime LastDailyChallengeTime;
        public long LastDailyChallengeTimeTicks;
        /// <summary>
        /// One entry per difficulty level for the current day; PostLoad drops the list when the
        /// last daily run was on another date.
        /// </summary>
        public List<DifficultyLevelHighscore> DailyChallengeHigscores;

        /// <summary>
        /// Currently assigned key id; null or empty means SelectHareLeQuinnKeyIfNotSet will choose
        /// one.
        /// </summary>
        public string MatchingHareLeQuinnKey;
        /// <summary>
        /// Key ids already consumed; they are excluded from the selection pool, and the first one
        /// is recycled once every configured key is in this list.
        /// </summary>
        public List<string> UsedHareLeQuinnKeys;

        /// <summary>
        /// Init sets 100, and PostLoad restores 100 whenever a loaded value is zero or negative.
        /// </summary>
        public double SlotJackpot;

        /// <summary>
        /// Replaces every collection with a new empty list and creates new news data flagged as
        /// first start. Difficulty starts at 0, the jackpot at 100 and no HareLeQuinn key is
        /// assigned.
        /// </summary>
        public void Init()
        {
            UnlockedItemsGUIDs = new List<string>();
            FloorRecords = new List<FighterHighScoreData>();
            NewsData = new PersistentNewsData();
            PreSelectedSkins = new List<SelectedSkinData>();
            EncounteredObjects = new List<EncounteredObjectData>();
            DailyChallengeHigscores = new List<DifficultyLevelHighscore>();
            UnlockedShinyEnemies = new List<string>();
            
            NewsData.IsFirstAppStart = true;
            UnlockedDifficultyLevel = 0;

            SlotJackpot = 100;
            UsedHareLeQuinnKeys = new List<string>();
            MatchingHareLeQuinnKey = null;

            Version = CurrentVersion;
        }

        void RegisterDailyChallengeRun()
        {
        }

        /// <summary>
        /// Wipes the profile through Init, then relocks each configured fighter that has an unlock
        /// condition together with its reward paw, so fighters without a condition stay open.
        /// </summary>
        public void ResetEverything()
        {
            Init();

            // "Config hard resetet = alle Entriegelungen & HIghscores ausmachen."
            foreach (FighterSetting fighter in Runtime.Configuration.Fighters
                .Where(f => f.CharacterUnlockCondition != null))
            {
                fighter.IsLocked = true;
                fighter.RewardPaw.IsLocked = true;
            }
        }

        /// <summary>
        /// Chooses a key only when none is assigned. The pool is every configured item flagged as a
        /// HareLeQuinn key whose id is not in UsedHareLeQuinnKeys. When that pool is empty, the
        /// used list's first entry is taken out of it and reassigned, so keys cycle instead of
        /// running out.
        /// </summary>
        public void SelectHareLeQuinnKeyIfNotSet()
        {
            if (string.IsNullOrEmpty(MatchingHareLeQuinnKey))
            {
                List<string> HareLeQuinnKeysPool = Runtime.Configuration.Items
                    .Where(i => i.IsHareLeQuinnKey && !UsedHareLeQuinnKeys.Contains(i.PersistentId)).Select(i => i.PersistentId)
                    .ToList();

                if (!HareLeQuinnKeysPool.Any())
                {
                    // Aufschieben
                    var key = UsedHareLeQuinnKeys.First();
                    UsedHareLeQuinnKeys.Remove(key);
                    MatchingHareLeQuinnKey = key;
                } else if (HareLeQuinnKeysPool.All(k => k != MatchingHareLeQuinnKey))
                {
                    var randomKey = HareLeQuinnKeysPool.RandomOrDefault();
                    if (randomKey != null)
                    {
                        MatchingHareLeQuinnKey = randomKey;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the saved skin only if its id still exists in the configuration and the skin is
        /// unlocked; otherwise, or with no saved choice, it returns the fighter's DefaultSkin.
        /// Example: a saved choice pointing at a skin that was relocked yields DefaultSkin.
        /// </summary>
        public SkinSetting GetDefaultSkin(FighterSetting fighterSetting)
        {
            var defaultSkin =
                PreSelectedSkins.FirstOrDefault(s => s.CharacterID == fighterSetting.PersistentId);
            
            if (defaultSkin != null)
            {
                var skin = Runtime.Configuration.Skins.FirstOrDefault(s =>
                    s.PersistentId == defaultSkin.SkinID && !s.IsLocked);
                if (skin != null)
                {
                    return skin;
                }
            }

            return fighterSetting.DefaultSkin;
        }

        /// <summary>
        /// Updates the character's existing entry or adds one, keeping one entry per character id.
        /// The lock state is not checked here because GetDefaultSkin filters locked skins when
        /// reading.
        /// </summary>
        public void SetDefaultSkin(FighterSetting fighterSetting, SkinSetting skinSetting)
        {
            var defaultSkin =
                PreSelectedSkins.FirstOrDefault(s => s.CharacterID == fighterSetting.PersistentId);

            if (defaultSkin == null)
            {
                PreSelectedSkins.Add(new SelectedSkinData
                {
                    CharacterID = fighterSetting.PersistentId,
                    SkinID = skinSetting.PersistentId
                });
                return;
            }

            defaultSkin.SkinID = skinSetting.PersistentId; 
        }

        public void SetHareLeQuinnKey(string key)
        {
            MatchingHareLeQuinnKey = key;
        }

        /// <summary>
        /// Must run after a profile is loaded or created, because it derives state from the stored
        /// fields and copies unlocks onto the shared configuration.
        /// </summary>
        public void PostLoad()
        {
            LastDailyChallengeTime = new DateTime(LastDailyChallengeTimeTicks);
            // Daily highscores are kept only for the local calendar day of the last daily run. Any
            // other date clears them, including the zero-tick default of a profile that never
            // played one.
            if (DateTime.Now.Date != LastDailyChallengeTime.Date)
            {
                DailyChallengeHigscores = new List<DifficultyLevelHighscore>();
            }

            if (SlotJackpot <= 0)
            {
                SlotJackpot = 100;
            }

            if (UsedHareLeQuinnKeys == null)
            {
                UsedHareLeQuinnKeys = new List<string>();
            }
            
            // Same recycling as in SelectHareLeQuinnKeyIfNotSet: once every configured key is
            // used, the first used key is removed and becomes the matching key, here even when a
            // key is already assigned.
            if (UsedHareLeQuinnKeys.Count > 0)
            {
                List<string> HareLeQuinnKeysPool = Runtime.Configuration.Items
                    .Where(i => i.IsHareLeQuinnKey && !UsedHareLeQuinnKeys.Contains(i.PersistentId)).Select(i => i.PersistentId)
                    .ToList();

                if (!HareLeQuinnKeysPool.Any())
                {
                    // Aufschieben
                    var key = UsedHareLeQuinnKeys.First();
                    UsedHareLeQuinnKeys.Remove(key);
                    MatchingHareLeQuinnKey = key;
                }
            }

            // Rebuilds the runtime unlock list first, then sets each listed item's lock flag from
            // the saved GUIDs; items missing from UnlockedItemsGUIDs end up locked.
            Runtime.Configuration.ItemUnlockSettings.InitUnlockList();
            foreach (var unlockSetting in Runtime.Configuration.ItemUnlockSettings.RuntimeUnlocks)
            {
                bool dataItemIsUnlocked = UnlockedItemsGUIDs.Contains(unlockSetting.Item.PersistentId);

                unlockSetting.Item.IsLocked = !dataItemIsUnlocked;
            }

            // Recomputes the unlocked difficulty from every won run (MaxFloor above EndFloor) and
            // never goes below the stored value. Version 2 records map as level*3+1 and later
            // versions as level+1. Example: a won version 2 record at level 2 gives 7, a version 3
            // record at level 2 gives 3. Records below version 2 are skipped.
            int unlockedDifficultyLevel = UnlockedDifficultyLevel;
            foreach (FighterHighScoreData runData in FloorRecords)
            {
                foreach (var record in runData.FloorRecords)
                {
                    if (record.Version == 2)
                    {
                        if (record.MaxFloor > Runtime.Configuration.EndFloor)
                            unlockedDifficultyLevel = Mathf.Max(unlockedDifficultyLevel, (record.DifficultyLevel * 3) + 1);
                    }
                    else if (record.Version > 2)
                    {
                        if (record.MaxFloor > Runtime.Configuration.EndFloor)
                            unlockedDifficultyLevel = Mathf.Max(unlockedDifficultyLevel, record.DifficultyLevel + 1);
                    }
                }
            }

            UnlockedDifficultyLevel = unlockedDifficultyLevel;
            Version = CurrentVersion;
        }

        /// <summary>
        /// In Normal mode a win (maxFloor above EndFloor) raises UnlockedDifficultyLevel to at
        /// least difficulty+1 and unlocks win achievements, and every run, won or not, goes into
        /// the fighter's floor record. DailyChallenge mode changes only the daily highscores, and
        /// other modes record nothing. Example: winning at difficulty 4 with
        /// UnlockedDifficultyLevel 3 sets it to 5.
        /// </summary>
        public void RegisterRun(FighterSetting fighter, int maxFloor, int difficulty,
            List<PickupItemSetting> paws)
        {
            // Daten nur im Normal Mode übernehmen
            if (Runtime.ActiveSaveSettings.Mode == EGameMode.Normal)
            {
                if (maxFloor > Runtime.Configuration.EndFloor)
                {
                    int unlockedDifficultyLevel = difficulty + 1;
                    UnlockedDifficultyLevel = Mathf.Max(unlockedDifficultyLevel, UnlockedDifficultyLevel);

                    UnlockRunWonAchievements(fighter, maxFloor, difficulty, paws);
                }

                // A fighter's first run creates its record; later runs are appended through
                // AddRun.
                var existingHighScore = FloorRecords.FirstOrDefault(r => r.FighterId == fighter.PersistentId);
                if (existingHighScore != null)
                {
                    existingHighScore.AddRun(difficulty, maxFloor, paws);
                }
                else
                {
                    FloorRecords.Add(new FighterHighScoreData(fighter.PersistentId, difficulty, maxFloor, paws));
                }
            }
            
            // Im Daily Challange Mode werden seperate Rewards läufe geloggt
            else if (Runtime.ActiveSaveSettings.Mode == EGameMode.DailyChallenge)
            {
                RegisterDailyChallengeRun(fighter, maxFloor, difficulty,
                    paws);
            }
        }

        /// <summary>
        /// Keeps one highscore per difficulty level, and only a strictly higher floor replaces a
        /// stored one. Example: with floor 8 stored, a new floor 8 changes nothing, while floor 9
        /// replaces the floor, the paws and the version.
        /// </summary>
        private void RegisterDailyChallengeRun(FighterSetting fighter, int maxFloor, int difficulty,
            List<PickupItemSetting> luckyPaws)
        {
            // The field has no initializer, so it can be null here.
            if (DailyChallengeHigscores == null)
            {
                DailyChallengeHigscores = new List<DifficultyLevelHighscore>();
            }

            var usedPaws = luckyPaws.Select(l => l.PersistentId).ToList();

            var existingHighScore = DailyChallengeHigscores.FirstOrDefault(fr => fr.DifficultyLevel == difficulty);
            if (existingHighScore != null)
            {
                if (existingHighScore.MaxFloor < maxFloor)
                {
                    existingHighScore.MaxFloor = maxFloor;
                    existingHighScore.UsedPaws = usedPaws;
                    existingHighScore.Version = DifficultyLevelHighscore.CurrentVersion;
                }
            }
            else
            {
                DailyChallengeHigscores.Add(new DifficultyLevelHighscore(difficulty, maxFloor, usedPaws));
            }
            
            // Stamped on every daily run, improved or not, so PostLoad keeps today's scores;
            // PostLoad reads the ticks copy back.
            LastDailyChallengeTime = DateTime.Now;
            LastDailyChallengeTimeTicks = LastDailyChallengeTime.Ticks;
        }

        /// <summary>
        /// Lucky paw achievements need exactly 1, 2 or 3 paws, so 0 or more than 3 paws unlock none
        /// of them. Difficulty 20 or more unlocks both the level 10 and the level 20 achievement. A
        /// win at max difficulty also unlocks the reaper skin through the progress data's
        /// UnlockItem.
        /// </summary>
        private void UnlockRunWonAchievements(FighterSetting fighter, int maxFloor, int difficulty, List<PickupItemSetting> paws)
        {
            if (maxFloor > Runtime.Configuration.EndFloor)
            {
                if (difficulty == Runtime.Configuration.MaxDifficultyLevel)
                {
                    Runtime.Progress.ProgressData.UnlockItem(Runtime.Configuration.ReaperSkin);
                }
                if (paws.Count == 1)
                {
                    AchievementSystem.UnlockAchievement(EAchievement.WinRun1Paw);
                }
                else if (paws.Count == 2)
                {
                    AchievementSystem.UnlockAchievement(EAchievement.WinRun2Paws);
                }
                else if (paws.Count == 3)
                {
                    AchievementSystem.UnlockAchievement(EAchievement.WinRun3Paws);
                }

                if (difficulty >= 10)
                {
                    AchievementSystem.UnlockAchievement(EAchievement.WinRunLevel10);
                }

                if (difficulty >= 20)
                {
                    AchievementSystem.UnlockAchievement(EAchievement.WinRunLevel20);
                }
            }
        }

        /// <summary>
        /// Never returns null: a fighter with no runs gets a new empty record at difficulty 0 and
        /// floor 0, and that record is not added to FloorRecords.
        /// </summary>
        public FighterHighScoreData GetHighScores(FighterSetting fighter)
        {
            var highScore = FloorRecords.FirstOrDefault(r => r.FighterId == fighter.PersistentId);
            if (highScore != null) return highScore;
            return new FighterHighScoreData(fighter.PersistentId, 0, 0, new List<PickupItemSetting>());
        }

        /// <summary>
        /// Counts by PersistentId. A null item is ignored, a first sighting adds an entry with
        /// count 1, and the count stops at int.MaxValue instead of wrapping negative.
        /// </summary>
        public void IncreaseEncounterCount(ScriptableObjectGUID item)
        {
            if (item == null)
            {
                return;
            }

            EncounteredObjectData existingEncouterElement =
                this.EncounteredObjects.FirstOrDefault(i => i.ObjectID == item.PersistentId);
            if (existingEncouterElement != null)
            {
                if (existingEncouterElement.Count < int.MaxValue)
                {
                    existingEncouterElement.Count++;
                }
            }
            else
            {
                this.EncounteredObjects.Add(new EncounteredObjectData
                {
                    ObjectID = item.PersistentId,
                    Count = 1
                });
            }
        }

        /// <summary>
        /// Returns 0 for a null item and for objects never encountered.
        /// </summary>
        public int GetEncounters(ScriptableObjectGUID item)
        {
            if (item == null)
            {
                return 0;
            }

            EncounteredObjectData existingEncouterElement =
                this.EncounteredObjects.FirstOrDefault(i => i.ObjectID == item.PersistentId);
            if (existingEncouterElement != null)
            {
                return existingEncouterElement.Count;
            }

            return 0;
        }

        /// <summary>
        /// Clears the lock flag on every call. The GUID record, encounter bump, notification and
        /// save happen only the first time the GUID is added, so unlocking an item again is silent
        /// and does not save.
        /// </summary>
        public void UnlockItem(ScriptableObjectGUID item)
        {
            if (item == null)
            {
                return;
            }

            item.IsLocked = false;

            if (!UnlockedItemsGUIDs.Contains(item.PersistentId))
            {
                UnlockedItemsGUIDs.Add(item.PersistentId);

                IncreaseEncounterCount(item);

                //send notification
                ShowNotification(item);

                // Save Progress after each Item
                Runtime.Progress.SaveProgress();
                
            }
        }

        /// <summary>
        /// Chooses the text key and image by the item's runtime type; an item that is none of the
        /// three types gets no notification.
        /// </summary>
        private void ShowNotification(ScriptableObjectGUID item)
        {
            if (item is FighterSetting fighter)
            {
                Runtime.Instance.NotificationScreen.AddNotification(
                    LocaHelper.GetTranslation("MainScene/Notifications/NewCharacterUnlocked",
                        ("CharacterName", fighter.Name.ToString()))
                    , fighter.FighterPerk.GetImage(null, fighter.DefaultSkin)
                );
            }
            else if (item is PickupItemSetting pickup)
            {
                Runtime.Instance.NotificationScreen.AddNotification(
                    LocaHelper.GetTranslation("MainScene/Notifications/NewItemUnlocked",
                        ("ItemName", pickup.GetName()))
                    , pickup.GetImage()
                );
            }
            else if (item is SkinSetting skin)
            {
                Runtime.Instance.NotificationScreen.AddNotification(
                    LocaHelper.GetTranslation("MainScene/Notifications/NewSkinUnlocked",
                        ("CharacterName", skin.Fighter.Name.ToString()),
                        ("OutfitName", skin.SkinItem.GetName()))
                    , skin.SkinItem.GetImage()
                );
            }
        }

        /// <summary>
        /// Relocks the item and forgets its GUID, but leaves encounter counts alone and does not
        /// save.
        /// </summary>
        public void RemoveItemFromUnlockList(ScriptableObjectGUID item)
        {
            if (item == null)
            {
                return;
            }

            item.IsLocked = true;

            if (UnlockedItemsGUIDs.Contains(item.PersistentId))
            {
                UnlockedItemsGUIDs.Remove(item.PersistentId);
            }
        }

        /// <summary>
        /// Collects the current game's lucky paw perks and passes the fighter, reached floor and
        /// difficulty to the full RegisterRun, then saves whatever the mode.
        /// </summary>
        public void RegisterRun()
        {
            var paws = Game.Instance.Data.Perks
                .Where(p => p.Setting.Type == EPickupItemType.LuckyPaw)
                .Select(i => i.Setting).ToList();

            // core
            RegisterRun(Game.Instance.Data.Fighter.Setting, Game.Instance.Data.MapData.Floor,
                Game.Instance.Data.DifficultyLevel, paws);

            Runtime.Progress.SaveProgress();
        }

        /// <summary>
        /// Adds the enemy's id once and notifies only on that first unlock, showing the shiny
        /// skin's idle sprite; later calls do nothing.
        /// </summary>
        public void UnlockShiny(EnemySetting enemySetting)
        {
            if (enemySetting == null)
            {
                return;
            }

            if (!UnlockedShinyEnemies.Contains(enemySetting.PersistentId))
            {
                UnlockedShinyEnemies.Add(enemySetting.PersistentId);

                Runtime.Instance.NotificationScreen.AddNotification(
                    LocaHelper.GetTranslation("MainScene/Notifications/NewShinyEnemy",
                        ("Name", enemySetting.Name.ToString()))
                    , enemySetting.ShinySkin.IdleSprite
                );
            }
        }

        /// <summary>
        /// Needs both a shiny skin on the enemy and its unlocked id, so an id stored for an enemy
        /// without a shiny skin still reports false.
        /// </summary>
        public bool IsShinyUnlocked(EnemySetting enemySetting)
        {
            return enemySetting.HasShinySkin && this.UnlockedShinyEnemies.Contains(enemySetting.PersistentId);
        }
    }
}
