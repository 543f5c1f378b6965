using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gameplay;
using Gameplay.Claws.Settings;
using Gameplay.Enemies;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The claw turn in the first room (a healing claw room), played by the player's input: skipping the
    /// turn, and each other claw type given to the run as its default claw before it enters the room.
    /// </summary>
    public class ClawMachineTests
    {
        private PlayerSession _run;
        private ClawMachine _machine;

        /// <summary>From floor 1's map into a fight room.</summary>
        private static readonly string[] IntoFightRoom = { "press UIRightButton", "wait 1.5", "press UIRightButton", "wait 5.5" };

        private static ClawSetting Setting(string clawName) => Platforms.Runtime.Configuration.Claws.First(c => c.name == clawName);

        /// <summary>
        /// A new run whose healing room gets the named claw as default claw and whose fights get the
        /// given claws, walked into the healing room or a fight room.
        /// </summary>
        private void EnterRoomWithClaw(string clawName, bool fight = false, params string[] fightClaws)
        {
            _run = new PlayerSession();
            _run.Run(PlayerSession.NewRun);
            Gameplay.Game.Instance.Data.DefaultClaw = Setting(clawName);
            if (fightClaws.Length > 0)
            {
                Gameplay.Game.Instance.Data.Claws = fightClaws.Select(c => Setting(c).GenerateData()).ToList();
            }
            _run.Run(fight ? IntoFightRoom : PlayerSession.IntoFirstRoom);
            _machine = Gameplay.Game.Instance.ClawMachine;
            for (int i = 0; i < 100 && !(_machine.CurrentClaw != null && _machine.CurrentClaw.SpawnMovementDone); i++)
            {
                _run.Run("wait 0.1");
            }
            Assert.Equal(clawName + "Prefab(Clone)", _machine.CurrentClaw.name);
        }

        /// <summary>Plays the claw turn out while the box stands; returns the items that reached the conveyor.</summary>
        private List<PickupItemData> ConveyedUntilRoomEnds()
        {
            List<PickupItemData> conveyed = new List<PickupItemData>();
            for (int i = 0; i < 1500 && _machine.ClawMachineBox != null; i++)
            {
                conveyed.AddRange(_machine.CollectedItemDisplay.MovingItems.Select(ui => ui.CollectedItem.ItemData).Except(conveyed));
                _run.Run("wait 0.01");
            }
            return conveyed;
        }

        [Fact]
        public void SkipButtonEndsTheTurnWithoutCollecting()
        {
            EnterRoomWithClaw("NormalClaw");
            Assert.True(_machine.SkipTurnButton.gameObject.activeSelf);

            _run.Run("click SkipTurnButton", "wait 0.1");

            Assert.Null(_machine.CurrentClaw);
            Assert.False(_machine.SkipTurnButton.gameObject.activeSelf);
            Assert.Empty(ConveyedUntilRoomEnds());
            Assert.Contains("Game/MapUI/FloorLabel", _run.Screen());
        }

        [Theory]
        [InlineData("HarpoonClaw")]
        [InlineData("StickyCaneClaw")]
        [InlineData("TentacleClaw")]
        public void ClawDroppedOverAnItemCollectsFromTheCabinet(string clawName)
        {
            EnterRoomWithClaw(clawName);
            float x = _machine.CurrentClaw.Slider.position.x;
            PickupItem target = _machine.CurrentItems.Where(i => i.Data.Setting.Type != EPickupItemType.Filler)
                .OrderBy(i => Math.Abs(i.transform.position.x - x)).First();
            float distance = target.transform.position.x - x;
            string seconds = (Math.Abs(distance) / _machine.CurrentClaw.Data.Setting.HorizontalSpeed / UnityEngine.Time.timeScale).ToString(CultureInfo.InvariantCulture);
            List<PickupItemData> inCabinet = _machine.CurrentItems.Select(i => i.Data).ToList();
            _run.Run((distance > 0 ? "hold UIRightButton " : "hold UILeftButton ") + seconds, "press DropClaw");

            List<PickupItemData> conveyed = ConveyedUntilRoomEnds();

            Assert.NotEmpty(conveyed);
            Assert.All(conveyed, data => Assert.Contains(data, inCabinet));
        }

        [Fact]
        public void HarpoonShotOverEmptySpaceCollectsNothing()
        {
            EnterRoomWithClaw("HarpoonClaw");
            float x = _machine.CurrentClaw.Slider.position.x;
            foreach (PickupItem item in _machine.CurrentItems.Where(i => Math.Abs(i.transform.position.x - x) < 2.5f).ToList())
            {
                _machine.StartCoroutine(_machine.DestroyItem(item, false));
            }
            _run.Run("wait 0.1", "press DropClaw");

            Assert.Empty(ConveyedUntilRoomEnds());
        }
    }
}
