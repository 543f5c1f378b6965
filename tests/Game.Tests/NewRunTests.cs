using System;
using System.IO;
using Gameplay;
using Platforms.Handler;
using Player;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Starts the player in-process with a fresh data folder and clicks through a new run: save slot 1,
    /// the first fighter, debt level 0 and the lucky paws, up to floor 1's map; then walks into the
    /// first room.
    /// </summary>
    public sealed class NewRunFixture
    {
        public readonly StringWriter Output = new StringWriter();
        public readonly GamePlayer Player;
        public readonly string MapScreen;

        public NewRunFixture()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid()));
            Player = new GamePlayer(Output);
            Player.Start();
            foreach (string line in new[]
            {
                "wait 0.1", "click StartGameButton", "click SlotPrefab(Clone)", "wait 0.1",
                "click CharacterSelectionScreen/StartButton", "wait 0.5", "click DifficultySelectionScreen/NextButton",
                "wait 0.5", "click LuckyPawSelectionScreen/StartButton", "wait 2",
            })
            {
                Player.Execute(line);
            }
            MapScreen = Screen();
            foreach (string line in new[] { "press UIRightButton", "wait 1", "press UIUpButton", "wait 1", "press UIDownButton", "wait 4" })
            {
                Player.Execute(line);
            }
        }

        public string Screen()
        {
            Output.GetStringBuilder().Clear();
            Player.Execute("screen");
            return Output.ToString();
        }
    }

    public class NewRunTests : IClassFixture<NewRunFixture>
    {
        private readonly NewRunFixture _run;

        public NewRunTests(NewRunFixture run)
        {
            _run = run;
        }

        [Fact]
        public void NewRunReachesTheFirstFloorsMap()
        {
            Assert.Contains("Game/MapUI/FloorLabel: Floor 1/", _run.MapScreen);
            Assert.DoesNotContain("StartMenu/", _run.MapScreen);
            Assert.Equal(1, Gameplay.Game.Instance.Data.MapData.Floor);
        }

        [Fact]
        public void SavedRunReadsBackAsTheSameRun()
        {
            byte[] saved = File.ReadAllBytes(Path.Combine(PCHandler.SaveLocation, "Slot_1.save"));
            GameData loaded = new GameData();
            using (BinaryReader reader = new BinaryReader(new MemoryStream(saved)))
            {
                loaded.Load(reader);
            }
            MemoryStream again = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(again))
            {
                loaded.Save(writer);
            }

            Assert.Equal(Gameplay.Game.Instance.Data.Fighter.Setting, loaded.Fighter.Setting);
            Assert.Equal(Gameplay.Game.Instance.Data.Items.Count, loaded.Items.Count);
            Assert.Equal(saved, again.ToArray());
        }
    }
}
