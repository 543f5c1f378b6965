/*
 * Keeps a static cache of which achievements are unlocked and passes each new unlock to
 * Runtime.PlatformHandler. Init must run first, because the other methods index the cache
 * directly. UpdateAchievements polls saved progress at most once per real-time second, while
 * OnUpgradeItem and OnDealingDamage grant achievements straight from game events. An entry turns
 * true only when the platform reports success, so a rejected unlock is tried again on the next
 * check.
 */
using System;
using System.Collections.Generic;
using Gameplay.Fighters.Settings;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;

namespace Platforms.Achievements
{
    public static class AchievementSystem
    {
        /// <summary>
        /// Init gives this one false entry per enum value and Release empties it, so it only holds
        /// keys between those two calls.
        /// </summary>
        private static Dictionary<EAchievement, bool> _temporaryUnlockState;
        private static bool _achievementsDisabled;

        public static void Init()
        {
            _temporaryUnlockState = new Dictionary<EAchievement, bool>();
            _achievementCheckTimer = 0;
            foreach (EAchievement achievement in Enum.GetValues(typeof(EAchievement)))
            {
                _temporaryUnlockState.Add(achievement, false);
            }
        }

        /// <summary>
        /// Real-time stamp of the last full check; Init sets it to 0, so no check runs until a full
        /// second of real time has passed since startup.
        /// </summary>
        private static double _achievementCheckTimer;

        public static void UpdateAchievements()
        {
            if (_achievementsDisabled)
                return;

            // Throttle on unscaled time: with the stamp at 12.4, a call at 13.1 returns because
            // 0.7 < 1, and a call at 13.4 runs and moves the stamp to 13.4.
            if (UnityEngine.Time.realtimeSinceStartupAsDouble - _achievementCheckTimer < 1)
                return;
            _achievementCheckTimer = UnityEngine.Time.realtimeSinceStartupAsDouble;

            foreach (var fighter in Runtime.Configuration.Fighters)
            {
                var data = Runtime.Progress.ProgressData.GetHighScores(fighter);
                if (data.HasCompletedARun())
                    UnlockAchievement(fighter.CharacterWinAchievement);
            }

            // Character achievements follow from the character's setting no longer being locked,
            // so an unlock gained anywhere is picked up on the next pass.
            if (!Runtime.Configuration.AchievementSetting.HareLQuinn.IsLocked)
            {
                UnlockAchievement(EAchievement.RescueHareLQuinn);
            }

            if (!Runtime.Configuration.AchievementSetting.MrBoney.IsLocked)
            {
                UnlockAchievement(EAchievement.UnlockMrBoney);
            }

            if (!Runtime.Configuration.AchievementSetting.Augmentus.IsLocked)
            {
                UnlockAchievement(EAchievement.UnlockAugmentus);
            }

            if (!Runtime.Configuration.AchievementSetting.SmittyBarb.IsLocked)
            {
                UnlockAchievement(EAchievement.UnlockSmittyBarb);
            }

            if (!Runtime.Configuration.AchievementSetting.FiffyFortuna.IsLocked)
            {
                UnlockAchievement(EAchievement.UnlockFortuna);
            }

            if (Gameplay.Game.Instance != null && Gameplay.Game.Instance.Data != null &&
                Gameplay.Game.Instance.Data.Fighter != null)
            {
                // Thresholds are inclusive, so exactly 1000 counts.
                if (Gameplay.Game.Instance.Data.Fighter.Strength >= 1000)
                {
                    UnlockAchievement(EAchievement.BigStrength);
                }

                if (Gameplay.Game.Instance.Data.Fighter.Block >= 1000)
                {
                    UnlockAchievement(EAchievement.BigBlock);
                }
            }
        }

        public static void OnUpgradeItem(PickupItemData item)
        {
            if (item.Setting == Runtime.Configuration.AchievementSetting.Pearl)
            {
                UnlockAchievement(EAchievement.UpgradePearl);
            }
        }

        public static void OnDealingDamage(double damage)
        {
            if (damage >= 5000)
            {
                UnlockAchievement(EAchievement.BigDamage);
            }
        }

        /// <summary>
        /// With no entry for the key, before Init or after Release, this throws instead of
        /// returning false.
        /// </summary>
        public static bool HasUnlocked(EAchievement achievement)
        {
            return _temporaryUnlockState[achievement];
        }

        /// <summary>
        /// Achievements already cached as true are never sent again; a false return from the
        /// platform leaves the entry false so a later call retries.
        /// </summary>
        public static void UnlockAchievement(EAchievement achievement)
        {
            if (_achievementsDisabled)
                return;
            if (_temporaryUnlockState[achievement])
                return;
            if (Runtime.PlatformHandler.UnlockAchievement(achievement))
            {
                _temporaryUnlockState[achievement] = true;
            }
        }

        public static void Release()
        {
            _temporaryUnlockState.Clear();
        }
    }
}
