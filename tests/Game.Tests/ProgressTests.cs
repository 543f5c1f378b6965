/*
 * Each test starts the player on a fresh data folder, has it quit so the progress file is written,
 * then edits or damages that file and starts a second session with keepData so the same folder is
 * read back. SteamUserStats.Achievements is static, so tests that check it clear it first.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Platforms;
using Platforms.Handler;
using Steamworks;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Progress.json through the player: encounters from a claw drop are saved and read back at the next
    /// start, the compendium hides what was never encountered, a won run in the file unlocks, notifies and
    /// earns its achievement only, and a damaged file gives a fresh profile.
    /// </summary>
    public class ProgressTests
    {
        /// <summary>
        /// A property, so the path is built anew at each use rather than once.
        /// </summary>
        private static string ProgressFile => Path.Combine(Application.persistentDataPath, PCHandler.ProgressFileName);

        [Fact]
        public void EncountersOfARunAreReadBackAndUnseenObjectsStayHidden()
        {
            SteamUserStats.Achievements.Clear();
            PlayerSession run = new PlayerSession();
            Assert.True(Unity.Services.Analytics.AnalyticsService.DataCollectionStarted);
            run.Run(PlayerSession.NewRun);
            run.Run(PlayerSession.IntoFirstRoom);
            // Drops the claw in the first room, waits for its action, then opens the compendium's
            // items tab from the pause screen.
            run.Run("wait 3", "press DropClaw", "wait 12", "click ExitButton", "wait 0.5", "click PauseScreen/CompendiumButton", "wait 0.5", "click ItemsTab/Button", "wait 0.5");
            // First throws if every item sticker has been encountered, so this relies on at least
            // one unseen item.
            StickerItem unseen = Gameplay.Game.Instance.PauseScreen.Compendium.StickerList.ItemParent.GetComponentsInChildren<StickerItem>()
                .First(s => Runtime.ProgressData.GetEncounters(s.Sticker.RelatedObject) == 0);
            unseen.OnPointerClick(null);
            run.Run("wait 0.1");
            // An unseen sticker's click must not open the item display.
            Assert.False(Gameplay.Game.Instance.PauseScreen.Compendium.ItemDisplay.gameObject.activeSelf);
            // Snapshot of (id, count) pairs taken before quitting; the later Assert.Equal compares
            // them as an ordered sequence.
            var encounters = Runtime.ProgressData.EncounteredObjects.Select(e => (e.ObjectID, e.Count)).ToList();
            run.Run("quit");

            // The constructor alone starts the player and reaches the menu, which is enough for
            // the file to be read back.
            new PlayerSession(keepData: true);
            Assert.Equal(encounters, Runtime.ProgressData.EncounteredObjects.Select(e => (e.ObjectID, e.Count)));
            // Encounters alone earn no achievement.
            Assert.Empty(SteamUserStats.Achievements);
        }

        [Fact]
        public void ARecordedWinUnlocksNotifiesAndEarnsItsAchievement()
        {
            SteamUserStats.Achievements.Clear();
            new PlayerSession().Run("quit");
            JObject progress = JObject.Parse(File.ReadAllText(ProgressFile));
            // Json.NET accepts the single quotes here: a Knight run recorded at MaxFloor 6 on debt
            // level 0.
            progress["FloorRecords"] = JArray.Parse("[{'FighterId':'Knight','FloorRecords':[{'Version':3,'DifficultyLevel':0,'MaxFloor':6,'UsedPaws':[]}]}]");
            // An older file, from before the daily challenge's scores.
            progress.Remove("DailyChallengeHigscores");
            File.WriteAllText(ProgressFile, progress.ToString());

            PlayerSession run = new PlayerSession(keepData: true);
            // Ten one-second waits, with every screen concatenated, so a notification shown only
            // briefly is still caught.
            string screens = string.Concat(Enumerable.Range(0, 10).Select(_ => { run.Run("wait 1"); return run.Screen(); }));

            Assert.Contains("NotificationScreen/Panel/Label: New fighter: Hermit", screens);
            Assert.Contains("Hermit", JObject.Parse(File.ReadAllText(ProgressFile))["UnlockedItemsGUIDs"].Values<string>());
            // The Hermit's unlock earns no other fighter's unlock achievement.
            Assert.Equal(new[] { "WinRunSirBunalot" }, SteamUserStats.Achievements);

            run.Run("click CompendiumButton", "wait 0.5", "click PawsTab/Button", "wait 0.5");
            // The sticker array is taken once and reused for both clicks below.
            StickerItem[] paws = Object.FindFirstObjectByType<StartMenu>().CompendiumScreen.StickerList.ItemParent.GetComponentsInChildren<StickerItem>();
            paws.First(p => p.Sticker.RelatedObject.PersistentId == "RoguePaw").OnPointerClick(null);
            run.Run("wait 0.1");
            // The Rogue paw is not unlocked, so its display stays empty.
            Assert.DoesNotContain("CompendiumScreen/ItemDisplay/NameLabel", run.Screen());
            paws.First(p => p.Sticker.RelatedObject.PersistentId == "KnightPaw").OnPointerClick(null);
            run.Run("wait 0.1");
            Assert.Contains("CompendiumScreen/ItemDisplay/NameLabel: Paw of might", run.Screen());
        }

        [Fact]
        public void ADamagedProgressFileGivesAFreshProfile()
        {
            new PlayerSession().Run("quit");
            // Cut-off JSON, and the backup is deleted so it cannot restore the old profile.
            File.WriteAllText(ProgressFile, "{\"UnlockedItemsGUIDs\": [\"Hermit\", ");
            File.Delete(ProgressFile + ".bak");

            new PlayerSession(keepData: true);

            // A fresh profile's jackpot of 100 shows the damaged file was replaced.
            Assert.Equal(100, Runtime.ProgressData.SlotJackpot);
            Assert.DoesNotContain("Hermit", Runtime.ProgressData.UnlockedItemsGUIDs);
            // The rewritten file holds no unlocks.
            Assert.Empty(JObject.Parse(File.ReadAllText(ProgressFile))["UnlockedItemsGUIDs"]);
        }
    }
}
