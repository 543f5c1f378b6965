/*
 * Plays the game scene as a player would: starting runs, walking floor 1's map by clicking nodes,
 * finishing rest rooms with one claw drop, pausing, dying and ending a run. Saves are checked
 * through the platform handler. A second PlayerSession then resumes from the start menu's slot and
 * compares the map, items and currencies with a snapshot taken before leaving. AtRunEnd builds a
 * content copy with a boss that dies at once and a Knight holding only swords, so two tests can
 * share the run's end.
 */
using System.Linq;
using Gameplay.Rooms.Data;
using Gameplay.Rooms.Settings;
using Platforms;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game scene from the player: walking floor 1's map (arrows and clicks) through two rest rooms to
    /// the exit, the run saved before each room and resumed from the slot, and the pause screen.
    /// </summary>
    public class GameSceneTests
    {
        /// <summary>One drop in a rest room, then any reward skipped, back to the map.</summary>
        private static readonly string[] FinishRestRoom =
        {
            "click ClawMachineButtonParent/DropButton", "wait 15", "click RewardSelectionTabPrefab(Clone)/SkipButton", "wait 3",
        };

        /// <summary>
        /// From the start menu this opens the saved slot. The 5 s wait lets the run load.
        /// </summary>
        private static readonly string[] Resume =
        {
            "click StartGameButton", "wait 0.1", "click SlotPrefab(Clone)", "wait 5",
        };

        /// <summary>
        /// Read from the current game on each use, so after a resume it is the new session's map.
        /// </summary>
        private static MapData Map => Gameplay.Game.Instance.Data.MapData;

        /// <summary>The map node of a tile: nodes are made column by column, bottom to top.</summary>
        private static string Node(int x, int y)
        {
            // Column-major numbering: if the map were 5 tiles high, Node(4, 3) would be 4 × 5 + 3
            // + 1 = node #24.
            return "NodeContainer/NodePrefab(Clone)#" + (x * Map.Map.GetLength(1) + y + 1);
        }

        [Fact]
        public void MapWalksTwoRoomsToTheNextFloorAndTheSlotResumesIt()
        {
            PlayerSession run = new PlayerSession();
            run.Run(PlayerSession.NewRun);
            run.Run(PlayerSession.IntoFirstRoom);
            run.Run(FinishRestRoom);
            // The first rest room counts as completed once it is left.
            Assert.True(Map.CurrentMapTile.Completed);

            // The exit lies behind an unfinished room: no path, the click is refused.
            run.Run("click " + Node(5, 2), "wait 2");
            // The refused click leaves the fighter on the first room's tile (2, 3).
            Assert.Equal(new UnityEngine.Vector2Int(2, 3), Map.CurrentMapPosition);

            run.Run("click " + Node(4, 3), "wait 5");
            Assert.Equal(new UnityEngine.Vector2Int(4, 3), Map.CurrentMapPosition);
            run.Run(FinishRestRoom);
            // After the second rest room is finished, the exit tile (5, 2) can be reached.
            run.Run("click " + Node(5, 2), "wait 5");

            Assert.Equal(2, Map.Floor);
            // Floor 2 is built from a boss-fight map.
            Assert.Equal(EMapType.Bossfight, Map.Setting.MapType);
            Assert.Contains("Game/MapUI/FloorLabel: Floor 2/", run.Screen());
            // The rebuilt map holds one fighter: the first floor's is gone.
            Assert.Single(Gameplay.Game.Instance.Map.FighterParent.GetComponentsInChildren<Gameplay.Rooms.MapFighter>());

            // Exit to the menu keeps the run shown on the map; the slot continues it.
            run.Run("click Game/ExitButton", "wait 0.5", "click PauseScreen/ExitToMainMenuButton", "wait 2");
            // Leaving to the menu keeps the run in save slot 1.
            Assert.True(Runtime.PlatformHandler.HasSave(1));
            // A snapshot of every tile's type and room name, so the resume can be shown to reload
            // this map rather than build a new one.
            string[] tiles = Map.Map.Cast<MapTileData>().Select(t => t.Type + "/" + t.RoomSetting?.name).ToArray();
            // A second session is started to resume from the saved slot.
            new PlayerSession(true).Run(Resume);
            Assert.Equal(2, Map.Floor);
            Assert.Equal(tiles, Map.Map.Cast<MapTileData>().Select(t => t.Type + "/" + t.RoomSetting?.name).ToArray());
            // Equal to its distinct list only if no boss is listed twice.
            Assert.Equal(Gameplay.Game.Instance.Data.FoughtBosses.Distinct(), Gameplay.Game.Instance.Data.FoughtBosses);
        }

        [Fact]
        public void TheRunIsSavedBeforeTheRoomAndResumedInIt()
        {
            PlayerSession run = new PlayerSession();
            run.Run(PlayerSession.NewRun);
            run.Run(PlayerSession.IntoFirstRoom);
            var data = Gameplay.Game.Instance.Data;
            // Items and coins are joined into strings so they can be compared after the resume.
            string items = string.Join(",", data.Items.Select(i => i.Setting.name));
            string coins = string.Join(",", data.Currencies.Values);
            // Quitting inside the room relies on the save made before entering it.
            run.Run("quit");

            new PlayerSession(true).Run(Resume);
            data = Gameplay.Game.Instance.Data;
            // The resumed run stands on the room's tile (2, 3), and the active claw machine shows
            // the room itself was re-entered.
            Assert.Equal(new UnityEngine.Vector2Int(2, 3), data.MapData.CurrentMapPosition);
            Assert.Equal(items, string.Join(",", data.Items.Select(i => i.Setting.name)));
            Assert.Equal(coins, string.Join(",", data.Currencies.Values));
            Assert.True(Gameplay.Game.Instance.ClawMachine.gameObject.activeInHierarchy);
        }

        [Fact]
        public void PauseResumesRestartsAfterConfirmationAndExitsToTheMenu()
        {
            PlayerSession run = new PlayerSession();
            run.Run(PlayerSession.NewRun);
            run.Run("click Game/ExitButton", "wait 0.5");
            Assert.Contains("Game/PauseScreen/ResumeButton", run.Screen());
            run.Run("click PauseScreen/ResumeButton", "wait 0.5");
            // After Resume no pause-screen element remains on screen.
            Assert.DoesNotContain("Game/PauseScreen/", run.Screen());

            // The pause key opens it as the button does.
            run.Run(PlayerSession.IntoFirstRoom);
            run.Run("press OpenPauseMenu", "wait 0.5", "click PauseScreen/RestartRun", "wait 0.5");
            // Restart asks for confirmation before doing anything.
            Assert.Contains("ConfirmationPopup/Description: ", run.Screen());
            run.Run("click ConfirmationPopup/OkButton", "wait 3");
            // The new run starts back on the map at (1, 2) on floor 1.
            Assert.Equal(new UnityEngine.Vector2Int(1, 2), Map.CurrentMapPosition);
            Assert.Contains("Game/MapUI/FloorLabel: Floor 1/", run.Screen());

            run.Run("click Game/ExitButton", "wait 0.5", "click PauseScreen/ExitToMainMenuButton", "wait 2");
            Assert.Contains("StartMenu/StartGameButton", run.Screen());
        }

        [Fact]
        public void AFallenFighterLosesTheSaveSeesTheRunAndRestarts()
        {
            // In this copy the Knight starts with 1 health, so skipped turns soon kill him.
            PlayerSession run = new PlayerSession(assets: PlayerSession.ContentCopy(("Fighters/Knight.json", "\"BaseHealth\": 50", "\"BaseHealth\": 1")));
            run.Run(PlayerSession.NewRun);
            run.Run(PlayerSession.IntoFirstFight);
            // The save exists during the fight, so its removal below comes from the death.
            Assert.True(Runtime.PlatformHandler.HasSave(1));
            // Fifty minutes of an earlier session: the hours are whole ones, not rounded.
            Gameplay.Game.Instance.Data.SavedRunTime = 3000;
            // Turns are skipped until the game-over screen shows. The cap of 30 keeps the loop
            // finite if the fighter survives, and the assertions then fail.
            for (int turn = 0; turn < 30 && !Gameplay.Game.Instance.GameOverScreen.IsShown(); turn++)
            {
                run.Run("click Game/ClawMachine/SkipTurnButton", "wait 3");
            }
            // Falling deletes the save in slot 1.
            Assert.False(Runtime.PlatformHandler.HasSave(1));
            // The screen pauses the game, so the outro video is skipped.
            run.Run("click Game/VideoPlayer/SkipButton", "wait 1", "click HiddenButtonParent/StatsButton", "wait 0.5");
            string screen = run.Screen();
            Assert.Contains("GameOverScreen/Title: Game over", screen);
            Assert.Contains("GameOverScreen/FloorLabel: Floor 1", screen);
            Assert.Contains("GameOverScreen/DebtLevelLabel: Debt 0", screen);
            // Contains matches the prefix, so it accepts "0h 5" followed by any digits.
            Assert.Contains("GameOverScreen/TimeLabel: 0h 5", screen);
            Assert.Contains("GameOverScreen/StatList/ItemListParent/ItemPrefab(Clone)/Label: Floor reached", screen);

            run.Run("click GameOverScreen/RestartRunButton", "wait 3");
            Assert.Equal(new UnityEngine.Vector2Int(1, 2), Map.CurrentMapPosition);
            // The restarted run uses the copy's Knight again, so health is 1.
            Assert.Equal(1, Gameplay.Game.Instance.Data.Fighter.Health);
            // The fallen run left a floor record for the Knight in the progress data.
            Assert.Contains(Runtime.Progress.ProgressData.FloorRecords, r => r.FighterId == "Knight");
        }

        /// <summary>A copy whose floor 1 fight room holds a one-health boss and ends the run, and a Knight with swords only.</summary>
        private static PlayerSession AtRunEnd()
        {
            // Each tuple replaces a text in one content file: floor 1's fight tile becomes a boss
            // fight, the run ends after floor 1, the boss has 1 health, the Knight has 500, and
            // the deck has no fluff and swords in place of the shield, bandage and dumbbell.
            PlayerSession run = new PlayerSession(assets: PlayerSession.ContentCopy(
                ("Maps/StartMap.json", "\"Empty\", \"Fight\", \"Nothing\"]", "\"Empty\", \"Bossfight\", \"Nothing\"]"),
                ("Config/GameConfiguration.json", "\"EndFloor\": 5", "\"EndFloor\": 1"),
                ("Enemies/Dragon.json", "\"BaseHealth\": 80", "\"BaseHealth\": 1"),
                ("Fighters/Knight.json", "\"BaseHealth\": 50", "\"BaseHealth\": 500"),
                ("Decks/KnightDeck.json", "\"FluffCount\": 5", "\"FluffCount\": 0"), ("Decks/KnightDeck.json", "@Shield", "@Sword"),
                ("Decks/KnightDeck.json", "@Bandage", "@Sword"), ("Decks/KnightDeck.json", "@Dumbbell", "@Sword")));
            run.Run(PlayerSession.NewRun);
            run.Run(PlayerSession.IntoFirstFight);
            // The route's fight room is now the boss fight.
            Assert.Equal(Gameplay.Rooms.EMapTileType.Bossfight, Map.CurrentMapTile.Type);
            // Claw drops continue until the run-end screen shows, capped at 40 drops.
            for (int drop = 0; drop < 40 && !Gameplay.Game.Instance.RunEndScreen.IsShown(); drop++)
            {
                run.Run("press DropClaw", "wait 4");
            }
            // The video is skipped so the run-end screen can be read.
            run.Run("click Game/VideoPlayer/SkipButton", "wait 1");
            return run;
        }

        [Fact]
        public void TheRunEndAfterTheLastBossContinuesIntoEndlessFloors()
        {
            PlayerSession run = AtRunEnd();
            string screen = run.Screen();
            Assert.Contains("RunEndScreen/PawItemDisplay/NameLabel: ", screen);
            Assert.Contains("RunEndScreen/DebtLevelLabel: Debt level 1 unlocked", screen);
            // Continuing offers a reward, which is skipped before the new floor loads.
            run.Run("click RunEndScreen/StartButton", "wait 3", "click RewardSelectionTabPrefab(Clone)/SkipButton", "wait 4");
            Assert.Equal(2, Map.Floor);
            // The "/∞" shows that the floors after the end floor are endless.
            Assert.Contains("Game/MapUI/FloorLabel: Floor 2/∞", run.Screen());
            // The floor 1 boss counts as fought.
            Assert.Contains("Dragon", Gameplay.Game.Instance.Data.FoughtBosses);
        }

        [Fact]
        public void TheRunEndExitShowsTheWinAndTheHighscore()
        {
            PlayerSession run = AtRunEnd();
            run.Run("click RunEndScreen/ExitButton", "wait 5");
            // Leaving after the win deletes the save as well.
            Assert.False(Runtime.PlatformHandler.HasSave(1));
            Assert.Contains("GameOverScreen/Title: You won", run.Screen());
            // The high-score toggle is opened from the start menu's slot, after the exit to the
            // menu.
            run.Run("click GameOverScreen/ExitToMenuButton", "wait 2", "click StartGameButton", "click SlotPrefab(Clone)", "wait 0.1",
                "click CharacterInfoPanel/HighscoreToggle", "wait 0.1");
            // The winning run is listed as reaching floor 2.
            Assert.Contains("HighscoreDisplay/ListParent/EntryPrefab(Clone)/FloorLabel: Floor 2", run.Screen());
        }
    }
}
