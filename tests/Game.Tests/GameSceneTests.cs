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
            "click ClawMachine/DropButton", "wait 15", "click RewardSelectionTabPrefab(Clone)/SkipButton", "wait 3",
        };

        private static readonly string[] Resume =
        {
            "click StartGameButton", "wait 0.1", "click SlotPrefab(Clone)", "wait 5",
        };

        private static MapData Map => Gameplay.Game.Instance.Data.MapData;

        /// <summary>The map node of a tile: nodes are made column by column, bottom to top.</summary>
        private static string Node(int x, int y)
        {
            return "NodeContainer/NodePrefab(Clone)#" + (x * Map.Map.GetLength(1) + y + 1);
        }

        [Fact]
        public void MapWalksTwoRoomsToTheNextFloorAndTheSlotResumesIt()
        {
            PlayerSession run = new PlayerSession();
            run.Run(PlayerSession.NewRun);
            run.Run(PlayerSession.IntoFirstRoom);
            run.Run(FinishRestRoom);
            Assert.True(Map.CurrentMapTile.Completed);

            // The exit lies behind an unfinished room: no path, the click is refused.
            run.Run("click " + Node(5, 2), "wait 2");
            Assert.Equal(new UnityEngine.Vector2Int(2, 3), Map.CurrentMapPosition);

            run.Run("click " + Node(4, 3), "wait 5");
            Assert.Equal(new UnityEngine.Vector2Int(4, 3), Map.CurrentMapPosition);
            run.Run(FinishRestRoom);
            run.Run("click " + Node(5, 2), "wait 5");

            Assert.Equal(2, Map.Floor);
            Assert.Equal(EMapType.Bossfight, Map.Setting.MapType);
            Assert.Contains("Game/MapUI/FloorLabel: Floor 2/", run.Screen());

            // Exit to the menu keeps the run shown on the map; the slot continues it.
            run.Run("click Game/ExitButton", "wait 0.5", "click PauseScreen/ExitToMainMenuButton", "wait 2");
            Assert.True(Runtime.PlatformHandler.HasSave(1));
            string[] tiles = Map.Map.Cast<MapTileData>().Select(t => t.Type + "/" + t.RoomSetting?.name).ToArray();
            new PlayerSession(true).Run(Resume);
            Assert.Equal(2, Map.Floor);
            Assert.Equal(tiles, Map.Map.Cast<MapTileData>().Select(t => t.Type + "/" + t.RoomSetting?.name).ToArray());
            Assert.Equal(Gameplay.Game.Instance.Data.FoughtBosses.Distinct(), Gameplay.Game.Instance.Data.FoughtBosses);
        }

        [Fact]
        public void TheRunIsSavedBeforeTheRoomAndResumedInIt()
        {
            PlayerSession run = new PlayerSession();
            run.Run(PlayerSession.NewRun);
            run.Run(PlayerSession.IntoFirstRoom);
            var data = Gameplay.Game.Instance.Data;
            string items = string.Join(",", data.Items.Select(i => i.Setting.name));
            string coins = string.Join(",", data.Currencies.Values);
            run.Run("quit");

            new PlayerSession(true).Run(Resume);
            data = Gameplay.Game.Instance.Data;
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
            Assert.DoesNotContain("Game/PauseScreen/", run.Screen());

            run.Run(PlayerSession.IntoFirstRoom);
            run.Run("click Game/ExitButton", "wait 0.5", "click PauseScreen/RestartRun", "wait 0.5");
            Assert.Contains("ConfirmationPopup/Description: ", run.Screen());
            run.Run("click ConfirmationPopup/OkButton", "wait 3");
            Assert.Equal(new UnityEngine.Vector2Int(1, 2), Map.CurrentMapPosition);
            Assert.Contains("Game/MapUI/FloorLabel: Floor 1/", run.Screen());

            run.Run("click Game/ExitButton", "wait 0.5", "click PauseScreen/ExitToMainMenuButton", "wait 2");
            Assert.Contains("StartMenu/StartGameButton", run.Screen());
        }
    }
}
