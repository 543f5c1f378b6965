/*
 * Each test builds its session through IntoMachine, which edits the loaded map and configuration
 * before a new run starts. It marks one map tile as a gambling room, filters the configured rooms
 * down to the gambling room of the requested machine, and lets the test change that room or the
 * configuration. The tests then click the machine's buttons, wait for it to finish, and check
 * coins, on-screen text and saved progress.
 */
using System;
using System.Linq;
using Gameplay;
using Gameplay.Rooms;
using Gameplay.Rooms.Settings;
using Platforms;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The gambling rooms, played from the player: the content is arranged so that the first room on the
    /// IntoFirstRoom route is a gambling room holding the one machine asked for. The run starts with 10 coins.
    /// </summary>
    public class GamblingTests
    {
        /// <summary>
        /// The name label of an offered item reward. Its presence on screen means an item was paid
        /// out.
        /// </summary>
        private const string Popup = "RewardSelectionTabPrefab(Clone)/RewardListParent/ItemRewardPrefab(Clone)/ItemDisplay/NameLabel";

        private static PlayerSession IntoMachine(EGamblingMachineType machine, Action<GameConfiguration, RoomSetting> arrange = null)
        {
            PlayerSession session = new PlayerSession();
            // This edit and the ones after it are made to the loaded assets before NewRun, so the
            // new run is built from them.
            AssetLoader.Get<MapSetting>("StartMap").MapTiles[2, 1] = EMapTileType.Gambling;
            GameConfiguration config = AssetLoader.Get<GameConfiguration>("GameConfiguration");
            // Non-gambling rooms are all kept. A gambling room stays only if it holds the
            // requested machine.
            config.Rooms = config.Rooms.Where(r => r.RoomType != EMapTileType.Gambling || r.GamblingMachineType == machine).ToArray();
            // The edit callback receives the one gambling room left. First throws if the
            // configuration has none for this machine.
            arrange?.Invoke(config, config.Rooms.First(r => r.RoomType == EMapTileType.Gambling));
            session.Run(PlayerSession.NewRun);
            session.Run(PlayerSession.IntoFirstRoom);
            return session;
        }

        /// <summary>
        /// The main currency as the run data holds it.
        /// </summary>
        private static double Coins => Gameplay.Game.Instance.Data.Currencies[Runtime.Configuration.MainCurrency];

        [Fact]
        public void PachinkoMissAsksToPayAgainAndRerollDoublesItsPrice()
        {
            PlayerSession s = IntoMachine(EGamblingMachineType.Pachinko, (c, r) => c.PachinkoCost = 4);
            // The start price shown is the cost of 4 set just above.
            Assert.Contains("PachinkoMachine/StartButton/CurrencyDisplay/AmountLabel: 4", s.Screen());
            s.Run("click PachinkoMachine/RerollButton/Button", "wait 0.1");
            // Trace: the starting 10 coins less a reroll price of 5 leaves 5, and the next reroll
            // is shown at 10.
            Assert.Equal(5, Coins);
            Assert.Contains("PachinkoMachine/RerollButton/CurrencyDisplay/AmountLabel: 10", s.Screen());
            s.Run("click PachinkoMachine/StartButton/Button", "wait 0.1", "hold UIRightButton 0.5", "wait 1", "click PachinkoMachine/DropButton", "wait 9");
            string screen = s.Screen();
            Assert.DoesNotContain(Popup, screen);
            // The miss leaves no item popup. The start button is disabled because 1 coin is now
            // under the cost of 4.
            Assert.Contains("PachinkoMachine/StartButton/Button [button, disabled]", screen);
            s.Run("click PachinkoMachine/StartButton/Button", "wait 0.5");
            // Trace: the start took 4 of the 5 coins, leaving 1. The click on the disabled button
            // charges nothing.
            Assert.Equal(1, Coins);
        }

        [Fact]
        public void LuckyWheelPaysTheSliceNearestThePeg()
        {
            PlayerSession s = IntoMachine(EGamblingMachineType.LuckyWheel);
            // Leave is refused while the paid spin runs.
            s.Run("click LuckyWheel/StartButton/Button", "wait 2", "click LuckyWheel/LeaveButton", "wait 18");
            Assert.Contains(Popup, s.Screen());
            // The paid spin took all 10 starting coins.
            Assert.Equal(0, Coins);
            var box = Gameplay.Game.Instance.LuckyWheel.LuckyWheelBox;
            // The slice whose check point lies closest to the target point.
            var nearest = box.Slices.OrderBy(c => Vector3.Distance(c.CheckPoint.position, box.TargetPoint.position)).First();
            // Assert.Same checks that the reward is that very item object, not just one equal to
            // it.
            Assert.Same(nearest.RewardItem, Gameplay.Game.Instance.LuckyWheel.GetRewardItems().Single());
        }

        [Theory]
        [InlineData(ESlotMachineReward.Coins, 100)]
        [InlineData(ESlotMachineReward.Loss, 0)]
        [InlineData(ESlotMachineReward.Jackpot, 101)]
        public void SlotMachinePaysTheDrawnSymbol(ESlotMachineReward drawn, double coins)
        {
            PlayerSession s = IntoMachine(EGamblingMachineType.SlotMachine,
                (c, r) => r.SlotMachineSettings.First(x => x.Reward == drawn).Probability = 1e9f);
            s.Run("click SlotMachine/StartButton/Button", "wait 8");
            // Compared to 3 decimal places because coins are a double.
            Assert.Equal(coins, Coins, 3);
            Assert.Equal(drawn == ESlotMachineReward.Jackpot ? 100 : 101, Runtime.ProgressData.SlotJackpot);
            // The button is disabled only when fewer than 10 coins remain, so the loss case (0)
            // expects it disabled and 100 and 101 expect it enabled.
            Assert.Contains("SlotMachine/StartButton/Button [button" + (coins < 10 ? ", disabled]" : "]"), s.Screen());
        }

        [Fact]
        public void SlotMachineItemAndCharacterPayOuts()
        {
            PlayerSession s = IntoMachine(EGamblingMachineType.SlotMachine, (c, r) => r.SlotMachineSettings.First(x => x.Reward == ESlotMachineReward.Item).Probability = 1e9f);
            s.Run("click SlotMachine/StartButton/Button", "wait 8", "click SlotMachine/LeaveButton", "wait 2");
            Assert.Contains(Popup, s.Screen());
            // Cleared before the second session so the assertion below sees only this unlock.
            SteamUserStats.Achievements.Clear();
            // The null-conditional skips slot entries that have no character.
            s = IntoMachine(EGamblingMachineType.SlotMachine, (c, r) => r.SlotMachineSettings.First(x => x.Character?.name == "MrBoney").Probability = 1e9f);
            s.Run("click SlotMachine/StartButton/Button", "wait 8");
            Assert.Contains("MrBoney", Runtime.ProgressData.UnlockedItemsGUIDs);
            Assert.Contains("UnlockMrBoney", SteamUserStats.Achievements);
            // The character payout leaves the balance at 100.
            Assert.Equal(100, Coins);
        }
    }
}
