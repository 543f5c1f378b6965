/*
 * Tests the start menu end to end. StartMenuFixture plays one long scripted session in its
 * constructor and stores screen snapshots and flags along the way. xUnit's class fixture builds it
 * once and shares it with every StartMenuTests test, and those tests only assert on the stored
 * values. Each constructor step depends on the state the previous one left, so their order
 * matters. The daily challenge, lucky paw and skin tests each build their own PlayerSession
 * instead, adding progress records directly before driving the menus.
 */
using System;
using System.IO;
using System.Linq;
using Platforms;
using Platforms.Handler;
using Platforms.Persistency;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Plays the start menu through the player: a Knight run in slot 1 left through the pause screen
    /// (its highscore), credits and links, the slots (preview, delete, an empty one), the highscores
    /// per fighter, the debt level cap, and a Rogue run in slot 2.
    /// </summary>
    public sealed class StartMenuFixture : PlayerSession
    {
        /// <summary>
        /// Whether the intro video object is active after returning to the menu from a run.
        /// </summary>
        public readonly bool IntroShownAgain;
        /// <summary>
        /// Screen snapshots taken in constructor order, each read by one or two tests.
        /// </summary>
        public readonly string Menu, Credits, Links, Slots, AfterDelete, KnightScores, RogueScores, Debt;
        public readonly bool SlotOneFileAfterDelete;

        public StartMenuFixture()
        {
            // Starts a Knight run and enters its first room, so slot 1 holds a saved Knight run
            // for the slot and highscore checks.
            Run(NewRun);
            Run(IntoFirstRoom);
            Run("click Game/ExitButton", "wait 0.5", "click PauseScreen/ExitToMainMenuButton", "wait 1");
            // The menu is looked up after returning, and its intro player is checked straight
            // away.
            StartMenu menu = UnityEngine.Object.FindFirstObjectByType<StartMenu>();
            IntroShownAgain = menu.IntroVideoPlayer.gameObject.activeSelf;
            Menu = Screen();
            Run("click CreditsButton", "wait 0.5");
            Credits = Screen();
            // Console output is captured while the two link buttons are clicked, because opened
            // links show up there as OpenURL lines. The original writer is restored right after,
            // so later output is not captured.
            TextWriter console = Console.Out;
            StringWriter links = new StringWriter();
            Console.SetOut(links);
            Run("click CreditsScreen/BackButton", "wait 0.5", "click DiscordButton", "click MobileButton");
            Console.SetOut(console);
            Links = links.ToString();
            Run("click StartGameButton", "wait 0.1");
            Slots = Screen();
            // Deletes the run in the first slot; the file check next records whether its save file
            // is gone.
            Run("click SlotPrefab(Clone)/DeleteButton", "wait 0.1");
            AfterDelete = Screen();
            SlotOneFileAfterDelete = File.Exists(Path.Combine(PCHandler.SaveLocation, "Slot_1.save"));
            // "#2" picks the second matching slot, and the highscore toggle shows scores for the
            // fighter selected by default.
            Run("click SlotPrefab(Clone)#2", "wait 0.1", "click CharacterInfoPanel/HighscoreToggle", "wait 0.1");
            KnightScores = Screen();
            // The second entry of the character list, which the tests expect to be the Rogue.
            Run("click CharacterList/ItemListParent/ItemPrefab(Clone)#2", "wait 0.1");
            RogueScores = Screen();
            // MaxButton and then RightButton on the debt chooser; the snapshot shows where the
            // level ends up.
            Run("click CharacterSelectionScreen/StartButton", "wait 0.5", "click DebtLevelChooser/MaxButton", "click DebtLevelChooser/RightButton");
            Debt = Screen();
            // Starts the Rogue run in slot 2, which the debt-level test checks through the game
            // data.
            Run("click DifficultySelectionScreen/NextButton", "wait 0.5", "click LuckyPawSelectionScreen/StartButton", "wait 2");
        }
    }

    public class StartMenuTests : IClassFixture<StartMenuFixture>
    {
        /// <summary>
        /// Built once and shared by all tests in this class, so a test must not change it.
        /// </summary>
        private readonly StartMenuFixture _run;

        public StartMenuTests(StartMenuFixture run)
        {
            _run = run;
        }

        [Fact]
        public void IntroPlaysOncePerSessionAndTheMenuShowsTheVersion()
        {
            // The intro does not play again when the same session returns to the menu.
            Assert.False(_run.IntroShownAgain);
            Assert.Contains("StartMenu/VersionNumberLabel: v" + Application.version, _run.Menu);
        }

        [Fact]
        public void CreditsOpenAndTheLinksOpenTheirAddresses()
        {
            // The links are checked in the captured console output, not in the screen text.
            Assert.Contains("StartMenu/CreditsScreen/BackButton", _run.Credits);
            Assert.Contains("OpenURL https://discord.gg/example", _run.Links);
            Assert.Contains("OpenURL https://game.example/mobile/", _run.Links);
        }

        [Fact]
        public void SlotsShowTheSavedRunAndDeleteEmptiesIt()
        {
            Assert.Contains("SlotPrefab(Clone)/SaveInfoDisplay/NameLabel: Knight", _run.Slots);
            // The Knight label gone from the screen and the file gone from disk together confirm
            // the delete.
            Assert.DoesNotContain("NameLabel: Knight", _run.AfterDelete);
            Assert.False(_run.SlotOneFileAfterDelete);
        }

        [Fact]
        public void HighscoresFollowTheSelectedFighter()
        {
            // A fighter without runs gets a floor 0 record from GetHighScores.
            Assert.Contains("HighscoreDisplay/ListParent/EntryPrefab(Clone)/FloorLabel: Floor 1", _run.KnightScores);
            Assert.Contains("HighscoreDisplay/ListParent/EntryPrefab(Clone)/FloorLabel: Floor 0", _run.RogueScores);
            // The Rogue's list holds none of the Knight's floor 1 record.
            Assert.DoesNotContain("FloorLabel: Floor 1", _run.RogueScores);
        }

        [Fact]
        public void NewRunInTheSecondSlotCapsTheDebtLevelAtTheUnlockedOne()
        {
            // Despite Max and Right, the label reads level 0, and the game data confirms a Rogue
            // run in slot 2 at difficulty 0.
            Assert.Contains("DebtLevelChooser/DebtLevelLabel: Debt level 0", _run.Debt);
            Assert.Equal("Rogue", Gameplay.Game.Instance.Data.Fighter.Setting.name);
            Assert.Equal(2, Gameplay.Game.Instance.Data.SaveSlot);
            Assert.Equal(0, Gameplay.Game.Instance.Data.DifficultyLevel);
        }
    }

    public class DailyChallengeTests
    {
        /// <summary>
        /// Locked until ten fighters have a completed run; then the entry rolls the day's fighter, deck,
        /// perks and paws, wears the won-run badge for today's won challenge at debt level 0, and Start
        /// begins a daily challenge run with them.
        /// </summary>
        [Fact]
        public void DailyChallengeUnlocksAfterTenCompletedRunsAndStartsTheDaysRun()
        {
            // With no records, the fifth list entry shows the unlock hint and a disabled start
            // button.
            PlayerSession locked = new PlayerSession();
            locked.Run("click StartGameButton", "click SlotPrefab(Clone)",
                "wait 0.1", "click CharacterList/ItemListParent/ItemPrefab(Clone)#5", "wait 0.1");
            Assert.Contains("CharacterSelectionScreen/UnlockedDisplay/UnlockLabel: Win a run with 10 different fighters to unlock.", locked.Screen());
            Assert.Contains("CharacterSelectionScreen/StartButton [button, disabled]", locked.Screen());

            PlayerSession session = new PlayerSession();
            // Adds a record for every fighter one floor past EndFloor, at difficulty 0 and with no
            // items, after this session is created and before its menu is driven.
            foreach (Gameplay.Fighters.Settings.FighterSetting fighter in Runtime.Configuration.Fighters)
            {
                Runtime.Progress.ProgressData.FloorRecords.Add(new FighterHighScoreData(fighter.PersistentId, 0,
                    Runtime.Configuration.EndFloor + 1, new System.Collections.Generic.List<Gameplay.Items.Settings.PickupItemSetting>()));
            }
            // A daily challenge record at debt level 0, one floor past EndFloor, for the won-run
            // badge checked below.
            Runtime.ProgressData.DailyChallengeHigscores.Add(new DifficultyLevelHighscore(0, Runtime.Configuration.EndFloor + 1, new System.Collections.Generic.List<string>()));
            session.Run("click StartGameButton", "click SlotPrefab(Clone)",
                "wait 0.1", "click CharacterList/ItemListParent/ItemPrefab(Clone)#5", "wait 0.1");
            Assert.Contains("CharacterSelectionScreen/CharacterNameLabel: Daily challenge", session.Screen());
            CharacterSelectionScreen characters = UnityEngine.Object.FindFirstObjectByType<CharacterSelectionScreen>();
            // An identity check: the daily challenge row's background is the run-won sprite object
            // itself.
            Assert.Same(characters.RunWonSprite, characters.CharacterList.Items.Single(i => i.Element is DailyChallengeMode).Background.sprite);
            session.Run("click CharacterSelectionScreen/StartButton", "wait 2");

            Gameplay.GameData data = Gameplay.Game.Instance.Data;
            // The run starts in daily challenge mode and holds the default daily challenge perk.
            Assert.Equal(Gameplay.Difficulty.EGameMode.DailyChallenge, data.GameMode);
            Assert.Contains(data.Perks, p => p.Setting == Runtime.Configuration.DefaultDailyChallengePerk);
        }
    }

    public class LuckyPawTests
    {
        /// <summary>A fighter without a won run has no paw slot; the Knight with one fills two and starts with both paws.</summary>
        [Fact]
        public void AFighterWithAWonRunStartsWithThePawsPicked()
        {
            PlayerSession session = new PlayerSession();
            // Only the Knight gets a record. The Rogue, the second entry, is tried first and shows
            // no paw slot.
            Runtime.Progress.ProgressData.FloorRecords.Add(new FighterHighScoreData("Knight", 0,
                Runtime.Configuration.EndFloor + 1, new System.Collections.Generic.List<Gameplay.Items.Settings.PickupItemSetting>()));
            session.Run("wait 1", "click StartGameButton", "click SlotPrefab(Clone)", "wait 0.1", "click CharacterList/ItemListParent/ItemPrefab(Clone)#2",
                "wait 0.1", "click CharacterSelectionScreen/StartButton", "wait 0.5", "click DifficultySelectionScreen/NextButton", "wait 0.5");
            Assert.DoesNotContain("PawSlot", session.Screen());

            // Backs out to the first fighter and returns to the paw screen.
            session.Run("click LuckyPawSelectionScreen/BackButton", "wait 0.5", "click DifficultySelectionScreen/BackButton", "wait 0.5",
                "click CharacterList/ItemListParent/ItemPrefab(Clone)", "wait 0.1", "click CharacterSelectionScreen/StartButton", "wait 0.5",
                "click DifficultySelectionScreen/NextButton", "wait 0.5");
            foreach (string slot in new[] { "PawSlot1", "PawSlot2" })
            {
                // Each slot takes the first item of the popup, so both hold the same paw, counted
                // twice below.
                session.Run("click " + slot, "wait 0.1", "click ItemSelectionPopup/ItemList/ItemListParent/ItemPrefab(Clone)", "wait 0.2");
            }
            session.Run("click LuckyPawSelectionScreen/StartButton", "wait 2");
            Assert.Equal(2, Gameplay.Game.Instance.Data.Perks.Count(p => p.Setting.name == "KnightPaw"));
        }
    }

    public class StartMenuSkinTests
    {
        /// <summary>
        /// A skin unlocked by the game's own unlock (saved to Progress.json) is picked through the skin popup,
        /// kept as the fighter's default skin across a restart, and worn by the runs; on a first start, an unlocked
        /// Hermit is shown when picked.
        /// </summary>
        [Fact]
        public void ThePickedSkinIsKeptAsTheDefaultAndWornByTheRuns()
        {
            // A first session is made, then the skin and the Hermit are unlocked through the
            // game's own unlock call. The sessions made with keepData after it keep that data.
            new PlayerSession();
            Runtime.ProgressData.UnlockItem(Runtime.Configuration.ReaperSkin);
            Runtime.ProgressData.UnlockItem(Runtime.Configuration.Fighters.First(f => f.name == "Hermit"));
            PlayerSession session = new PlayerSession(keepData: true);
            session.Run("click StartGameButton", "click SlotPrefab(Clone)", "wait 0.1", "click SkinSelectionButton", "wait 0.1",
                "click SkinSelectionPopup/ItemList/ItemListParent/ItemPrefab(Clone)", "wait 0.2");
            // Skips the first four NewRun steps and plays the rest from the point where the skin
            // was picked.
            session.Run(PlayerSession.NewRun[4..]);
            Assert.Equal("KnightReaperSkin", Gameplay.Game.Instance.Data.Fighter.CurrentSkin.name);
            session.Run("click Game/ExitButton", "wait 0.5", "click PauseScreen/ExitToMainMenuButton", "wait 1");

            PlayerSession restarted = new PlayerSession(keepData: true);
            // After the restart, the first fighter's default skin is still the Reaper skin.
            Assert.Equal("KnightReaperSkin", Runtime.ProgressData.GetDefaultSkin(Runtime.Configuration.Fighters[0]).name);
            restarted.Run("click StartGameButton", "wait 0.1", "click SlotPrefab(Clone)#2", "wait 0.1");
            // The Hermit's deck is drawn to be shown in the menu, where no run has started yet.
            Assert.DoesNotContain("[Exception]", restarted.RunLogged("click CharacterList/ItemListParent/ItemPrefab(Clone)#3", "wait 0.1"));
            // The Hermit entry opens and shows its name.
            Assert.Contains("CharacterSelectionScreen/CharacterNameLabel: Hermit", restarted.Screen());
            restarted.Run("click CharacterList/ItemListParent/ItemPrefab(Clone)", "wait 0.1");
            // Back on the first fighter, the new run still wears the kept skin.
            restarted.Run(PlayerSession.NewRun[4..]);
            Assert.Equal("KnightReaperSkin", Gameplay.Game.Instance.Data.Fighter.CurrentSkin.name);
        }
    }
}
