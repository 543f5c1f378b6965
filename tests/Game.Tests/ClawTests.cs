using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gameplay;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test walks a new run into the first room and drops the player's normal claw: over an
    /// item it carries it into the target box and onto the conveyor, over empty space it collects
    /// nothing.
    /// </summary>
    public class ClawTests
    {
        private NewRunFixture _run;
        private ClawMachine _machine;

        private void EnterRoomWithClawReady()
        {
            _run = new NewRunFixture();
            _machine = Gameplay.Game.Instance.ClawMachine;
            for (int i = 0; i < 100 && !(_machine.CurrentClaw != null && _machine.CurrentClaw.SpawnMovementDone); i++)
            {
                _run.Run("wait 0.1");
            }
            Assert.True(_machine.CurrentClaw.SpawnMovementDone);
        }

        /// <summary>
        /// Drops the claw and plays out its action while the box stands; returns the items that
        /// reached the conveyor and those that left the box.
        /// </summary>
        private (List<PickupItemData> Conveyed, List<PickupItem> Taken) DropAndCollect()
        {
            List<PickupItemData> conveyed = new List<PickupItemData>();
            List<PickupItem> before = _machine.CurrentItems.ToList(), taken = new List<PickupItem>();
            _run.Run("press DropClaw");
            for (int i = 0; i < 1200 && _machine.ClawMachineBox != null; i++)
            {
                taken = before.Where(item => !_machine.CurrentItems.Contains(item)).ToList();
                conveyed.AddRange(_machine.CollectedItemDisplay.MovingItems.Select(ui => ui.CollectedItem.ItemData).Except(conveyed));
                _run.Run("wait 0.01");
            }
            return (conveyed, taken);
        }

        private float ClawX => _machine.CurrentClaw.Slider.position.x;

        [Fact]
        public void ClawDroppedOverAnItemCarriesItOntoTheConveyor()
        {
            EnterRoomWithClawReady();
            float left = _machine.ClawMachineBox.LeftLimit.position.x, right = _machine.ClawMachineBox.RightLimit.position.x;
            PickupItem target = _machine.CurrentItems
                .Where(i => i.Data.Setting.Type != EPickupItemType.Filler && i.transform.position.x > left && i.transform.position.x < right)
                .OrderBy(i => Math.Abs(i.transform.position.x - ClawX)).First();
            float distance = target.transform.position.x - ClawX;
            string seconds = (Math.Abs(distance) / _machine.CurrentClaw.Data.Setting.HorizontalSpeed / UnityEngine.Time.timeScale).ToString(CultureInfo.InvariantCulture);
            _run.Run((distance > 0 ? "hold UIRightButton " : "hold UILeftButton ") + seconds);

            (List<PickupItemData> conveyed, List<PickupItem> taken) = DropAndCollect();

            Assert.Contains(target, taken);
            Assert.Contains(target.Data, conveyed);
        }

        [Fact]
        public void ClawDroppedOverEmptySpaceCollectsNothing()
        {
            EnterRoomWithClawReady();
            // Clears the claw's column; the items elsewhere stay in the box.
            foreach (PickupItem item in _machine.CurrentItems.Where(i => Math.Abs(i.transform.position.x - ClawX) < 2.5f).ToList())
            {
                _machine.StartCoroutine(_machine.DestroyItem(item, false));
            }
            _run.Run("wait 0.1");
            Assert.NotEmpty(_machine.CurrentItems);

            (List<PickupItemData> conveyed, List<PickupItem> taken) = DropAndCollect();

            Assert.Empty(taken);
            Assert.Empty(conveyed);
        }
    }
}
