using Xunit;

namespace Game.Tests
{
    public class NewRunTests
    {
        /// <summary>
        /// Starts the player in-process with a fresh data folder and clicks through a new run: save slot 1,
        /// the first fighter, debt level 0 and the lucky paws, up to floor 1's map.
        /// </summary>
        [Fact]
        public void NewRunReachesTheFirstFloorsMap()
        {
            PlayerSession run = new PlayerSession();
            run.Run(PlayerSession.NewRun);
            string map = run.Screen();
            Assert.Contains("Game/MapUI/FloorLabel: Floor 1/", map);
            Assert.DoesNotContain("StartMenu/", map);
            Assert.Equal(1, Gameplay.Game.Instance.Data.MapData.Floor);
        }
    }
}
