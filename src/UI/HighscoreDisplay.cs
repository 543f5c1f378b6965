/*
 * Builds a scrollable list of highscore rows for one fighter or for daily challenge results, and
 * scrolls it with the player's scroll axis. The rows come in three groups: first the records above
 * version 2 by descending difficulty, then the version 2 records in the same order, then at most
 * one older record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Fighters.Settings;
using Gameplay.Items.Settings;
using I2.Loc;
using Platforms.Persistency;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
    public class HighscoreDisplay: MonoBehaviour
    {
        public RectTransform NoRunDisplay;
        public HighscoreBox EntryPrefab;
        public RectTransform ListParent;
        public Scrollbar Scrollbar;

        public void Init(FighterSetting fighter)
        {
            var data = Platforms.Runtime.Progress.ProgressData.GetHighScores(fighter);
            var hasEntries = data.FloorRecords.Any();
            // The placeholder counts every record, including older ones, so it hides as soon as at
            // least one record of any version exists.
            NoRunDisplay.gameObject.SetActive(!hasEntries);
            InitHighscoreList(data.FloorRecords, false);
        }

        public void InitDailyChallenge(List<DifficultyLevelHighscore> highscores)
        {
            var hasEntries = highscores.Any();
            NoRunDisplay.gameObject.SetActive(!hasEntries);
            InitHighscoreList(highscores, true);
        }

        public void Update()
        {
            var value = ReInput.players.GetPlayer(0).GetAxis(RewiredConsts.Action.UIScrollOnly);
            // Unscaled time keeps scrolling working when the time scale is 0, and the step scales
            // with the handle size. At scroll speed 1, full axis, handle size 0.5 and 60 fps, each
            // frame moves about 1/60 × 0.5 × 2 ≈ 0.017, clamped to the 0 to 1 range.
            Scrollbar.value = Mathf.Clamp01(Scrollbar.value + value * Time.unscaledDeltaTime * Platforms.Runtime.Settings.ActiveSettings.ScrollSpeed * Scrollbar.size * 2);
        }
        
        private void InitHighscoreList(List<DifficultyLevelHighscore> highscores, bool isDailychallenge)
        {
            ListParent.DestroyAllChildren();
            foreach (var entry in highscores.Where(d => d.Version > 2).OrderByDescending(f => f.DifficultyLevel))
            {
                var instance = Instantiate(EntryPrefab, ListParent);
                instance.Init(entry, false, false, isDailychallenge);
            }
            foreach (var entry in highscores.Where(d => d.Version == 2).OrderByDescending(f => f.DifficultyLevel))
            {
                var instance = Instantiate(EntryPrefab, ListParent);
                instance.Init(entry, false, false, isDailychallenge);
            }
            // Of the records below version 2, only the one with the highest floor is listed.
            var firstBetaEntry = highscores.Where(d => d.Version < 2).OrderByDescending(f => f.MaxFloor).FirstOrDefault();
            if (firstBetaEntry != null)
            {
                var instance = Instantiate(EntryPrefab, ListParent);
                instance.Init(firstBetaEntry, false, false, isDailychallenge);
            }
        }
    }
}
