using System;
using System.IO;
using Gameplay;
using Platforms.Handler;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Starts the player in-process with a fresh data folder and clicks through a new run: save slot 1,
    /// the first fighter, debt level 0 and the lucky paws, up to floor 1's map; then walks into the
    /// first room.
    /// </summary>
    public sealed class NewRunFixture : PlayerSession
    {
        public readonly string MapScreen;

        public NewRunFixture()
        {
            Run(NewRun);
            MapScreen = Screen();
            Run(IntoFirstRoom);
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
