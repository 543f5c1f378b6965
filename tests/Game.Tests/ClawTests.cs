using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gameplay;
using Gameplay.Claws;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test walks a new run into the first room and drops the player's normal claw (or the claw
    /// given to the run as its default claw): over an item it carries it into the target box and onto
    /// the conveyor, over empty space it collects nothing.
    /// </summary>
    public class ClawTests
    {
        private PlayerSession _run;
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
        /// Drops the claw (unless already dropped over the given items) and plays out its action while
        /// the box stands; returns the items that reached the conveyor and those that left the box.
        /// </summary>
        private (List<PickupItemData> Conveyed, List<PickupItem> Taken) DropAndCollect(List<PickupItem> before = null)
        {
            List<PickupItemData> conveyed = new List<PickupItemData>();
            List<PickupItem> taken = new List<PickupItem>();
            if (before == null)
            {
                before = _machine.CurrentItems.ToList();
                _run.Run("press DropClaw");
            }
            for (int i = 0; i < 2000 && _machine.ClawMachineBox != null; i++)
            {
                taken = before.Where(item => !_machine.CurrentItems.Contains(item)).ToList();
                conveyed.AddRange(_machine.CollectedItemDisplay.MovingItems.Select(ui => ui.CollectedItem.ItemData).Except(conveyed));
                _run.Run("wait 0.01");
            }
            return (conveyed, taken);
        }

        private float ClawX => _machine.CurrentClaw.Slider.position.x;

        private static double Coins => Gameplay.Game.Instance.Data.Currencies[Platforms.Runtime.Configuration.MainCurrency];

        /// <summary>
        /// A new run whose first room (a healing room) gets the named claw as its default claw, on
        /// the shipped content or on a copy with the given text edits (file, old text, new text).
        /// </summary>
        private void EnterRoomWithClaw(string clawName, params (string File, string Old, string New)[] edits)
        {
            _run = new PlayerSession(assets: edits.Length == 0 ? null : PlayerSession.ContentCopy(edits));
            _run.Run(PlayerSession.NewRun);
            Gameplay.Game.Instance.Data.DefaultClaw = Platforms.Runtime.Configuration.Claws.First(c => c.name == clawName);
            _run.Run(PlayerSession.IntoFirstRoom);
            _machine = Gameplay.Game.Instance.ClawMachine;
            for (int i = 0; i < 100 && !(_machine.CurrentClaw != null && _machine.CurrentClaw.SpawnMovementDone); i++)
            {
                _run.Run("wait 0.1");
            }
            Assert.Equal(clawName + "Prefab(Clone)", _machine.CurrentClaw.name);
        }

        /// <summary>Moves the claw over the item by holding the arrow for the time its speed needs.</summary>
        /// <summary>Destroys the items within 2.5 units of the claw's column, again after those beside it have settled; those elsewhere stay in the box.</summary>
        private void ClearClawColumn()
        {
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (PickupItem item in _machine.CurrentItems.Where(i => Math.Abs(i.transform.position.x - ClawX) < 2.5f).ToList())
                {
                    _machine.StartCoroutine(_machine.DestroyItem(item, false));
                }
                _run.Run("wait 1");
            }
            Assert.NotEmpty(_machine.CurrentItems);
        }

        [Fact]
        public void ClawDroppedOverAnItemCarriesItOntoTheConveyor()
        {
            EnterRoomWithClawReady();
            float left = _machine.ClawMachineBox.LeftLimit.position.x, right = _machine.ClawMachineBox.RightLimit.position.x;
            PickupItem target = _machine.CurrentItems
                .Where(i => i.Data.Setting.Type != EPickupItemType.Filler && i.transform.position.x > left && i.transform.position.x < right)
                .OrderBy(i => Math.Abs(i.transform.position.x - ClawX)).First();
            _run.MoveClawOver(target);

            (List<PickupItemData> conveyed, List<PickupItem> taken) = DropAndCollect();

            Assert.Contains(target, taken);
            Assert.Contains(target.Data, conveyed);
        }

        [Fact]
        public void ClawDroppedOverEmptySpaceCollectsNothing()
        {
            EnterRoomWithClawReady();
            ClearClawColumn();

            (List<PickupItemData> conveyed, List<PickupItem> taken) = DropAndCollect();

            Assert.Empty(taken);
            Assert.Empty(conveyed);
        }

        [Fact]
        public void MagnetOverAMetalItemPullsOnlyMetalIntoTheChute()
        {
            EnterRoomWithClaw("MagnetClaw");
            float left = _machine.ClawMachineBox.LeftLimit.position.x, right = _machine.ClawMachineBox.RightLimit.position.x;
            // The highest coin within the claw's reach is the nearest to the magnet.
            PickupItem coin = _machine.CurrentItems.Where(i => i.Data.Setting.name == "Coin" && i.transform.position.x > left && i.transform.position.x < right)
                .OrderByDescending(i => i.transform.position.y).First();
            _run.MoveClawOver(coin);
            double coins = Coins;

            (List<PickupItemData> _, List<PickupItem> taken) = DropAndCollect();

            Assert.NotEmpty(taken);
            Assert.All(taken, item => Assert.Equal("Metal", item.Data.Material.name));
            Assert.True(Coins > coins);
        }

        [Fact]
        public void MagnetOverEmptySpaceCollectsNothing()
        {
            EnterRoomWithClaw("MagnetClaw");
            ClearClawColumn();
            // Metal beside the column could slide into the magnet's field while it descends: none is left.
            foreach (PickupItem metal in _machine.CurrentItems.Where(i => i.Data.Material.name == "Metal").ToList())
            {
                _machine.StartCoroutine(_machine.DestroyItem(metal, false));
            }
            _run.Run("wait 0.1");
            double coins = Coins;

            (List<PickupItemData> conveyed, List<PickupItem> taken) = DropAndCollect();

            Assert.Empty(taken);
            Assert.Empty(conveyed);
            Assert.Equal(coins, Coins);
        }

        [Fact]
        public void AntiGravityWithASidewaysPullDropsItemsIntoTheChute()
        {
            EnterRoomWithClaw("AntiGravityClaw", ("Claws/AntiGravityClaw.json", "\"Gravity\": {\"x\": 0,", "\"Gravity\": {\"x\": 6,"));
            List<PickupItem> before = _machine.CurrentItems.ToList();
            _run.Run("press DropClaw", "wait 1");
            // While gravity is turned, every item has left the floor.
            Assert.All(_machine.CurrentItems, item => Assert.True(item.transform.position.y > 1f));

            (List<PickupItemData> conveyed, List<PickupItem> taken) = DropAndCollect(before);

            Assert.True(taken.Count > 1);
            Assert.NotEmpty(conveyed);
        }

        /// <summary>Turns an aiming claw's rotator to the angle: left turns it up on the right side (90 degrees a second).</summary>
        private void TurnTo(UnityEngine.Transform rotator, float aim)
        {
            float Angle() => (rotator.localEulerAngles.z + 180f) % 360f - 180f;
            _run.Run((aim > 0 ? "hold UILeftButton " : "hold UIRightButton ") + (Math.Abs(aim) / 90f).ToString(CultureInfo.InvariantCulture), "wait 1");
            for (int i = 0; i < 20 && Math.Abs(Angle() - aim) > 1f; i++)
            {
                _run.Run(Angle() < aim ? "press UILeftButton" : "press UIRightButton", "wait 0.5");
            }
        }

        /// <summary>
        /// The aims (rotator angles) whose shot, fired as the claw fires it, meets the target before
        /// any other item.
        /// </summary>
        private List<float> ClearShots(SlingshotClaw claw, PickupItem target)
        {
            List<float> angles = new List<float>();
            float speed = claw.Config.BallLaunchSpeed / claw.Ball.Rigidbody.mass;
            for (float angle = -60f; angle <= 60f; angle += 0.25f)
            {
                UnityEngine.Vector2 dir = new UnityEngine.Vector2(MathF.Sin(angle * MathF.PI / 180f), -MathF.Cos(angle * MathF.PI / 180f));
                UnityEngine.Vector2 from = claw.Slider.position + dir * 0.5f;
                for (float t = 0f; t < 2f; t += 0.002f)
                {
                    UnityEngine.Vector2 p = from + dir * speed * t + UnityEngine.Physics2D.gravity * (t * t / 2f);
                    PickupItem hit = _machine.CurrentItems.FirstOrDefault(i => ((UnityEngine.Vector2)i.transform.position - p).magnitude < i.Data.Setting.CircleColliderRadius + claw.Ball.Collider.radius);
                    if (hit != null || p.y < 0f)
                    {
                        if (hit == target)
                        {
                            angles.Add(angle);
                        }
                        break;
                    }
                }
            }
            return angles;
        }

        [Fact]
        public void SlingshotShotAtACoinCollectsIt()
        {
            EnterRoomWithClaw("SlingshotClaw");
            SlingshotClaw claw = (SlingshotClaw)_machine.CurrentClaw;
            (PickupItem coin, List<float> aims) = _machine.CurrentItems.Where(i => i.Data.Setting.Type == EPickupItemType.Filler)
                .Select(i => (i, ClearShots(claw, i))).OrderByDescending(c => c.Item2.Count).First();
            TurnTo(claw.Rotator, aims[aims.Count / 2]);
            double coins = Coins;

            (List<PickupItemData> _, List<PickupItem> taken) = DropAndCollect();

            Assert.Contains(coin, taken);
            Assert.True(Coins > coins);
        }

        [Fact]
        public void PropellerBlowsTheItemItIsAimedAtIntoTheChute()
        {
            // The chute's wall ends at the floor, so an item blown along the floor falls in.
            EnterRoomWithClaw("PropellerClaw", ("Boxes/ClawMachineBox.json", "\"name\": \"Divider\",\n   \"position\": {\"x\": 2.15, \"y\": 0.75", "\"name\": \"Divider\",\n   \"position\": {\"x\": 2.15, \"y\": -1.5"));
            PropellerClaw claw = (PropellerClaw)_machine.CurrentClaw;
            PickupItem target = _machine.CurrentItems.OrderBy(i => i.transform.position.x).Last();
            UnityEngine.Vector2 toTarget = (UnityEngine.Vector2)target.transform.position - claw.Slider.position;
            Assert.True(toTarget.x > 0.5f);
            TurnTo(claw.Rotator, MathF.Atan2(toTarget.x, -toTarget.y) * 180f / MathF.PI);
            List<PickupItem> elsewhere = _machine.CurrentItems.Where(i => i.transform.position.x < target.transform.position.x - 2.5f).ToList();

            (List<PickupItemData> _, List<PickupItem> taken) = DropAndCollect();

            Assert.Contains(target, taken);
            Assert.Empty(taken.Intersect(elsewhere));
        }

        [Fact]
        public void AKeyTakenInARestRoomBecomesAPerkForTheSecretDoor()
        {
            // The rest room with the keys (from floor 2 on) is floor 1's first room.
            EnterRoomWithClaw("NormalClaw", ("Rooms/KeyRoom.json", "\"MinFloor\": 2", "\"MinFloor\": 1"),
                ("Rooms/HealingRoom.json", "\"DefaultLiquid\"", "\"FloorSpawnSetting\": {\"DontSpawn\": true}, \"DefaultLiquid\""));
            float left = _machine.ClawMachineBox.LeftLimit.position.x, right = _machine.ClawMachineBox.RightLimit.position.x;
            PickupItem key = _machine.CurrentItems.Where(i => i.Data.Setting.Type == EPickupItemType.SecretDoorItem && i.transform.position.x > left && i.transform.position.x < right)
                .OrderBy(i => Math.Abs(i.transform.position.x - ClawX)).First();
            _run.MoveClawOver(key);
            // Only keys are left in the claw's column.
            foreach (PickupItem item in _machine.CurrentItems.Where(i => i.Data.Setting.Type != EPickupItemType.SecretDoorItem && Math.Abs(i.transform.position.x - ClawX) < 2.5f).ToList())
            {
                _machine.StartCoroutine(_machine.DestroyItem(item, false));
            }

            (List<PickupItemData> _, List<PickupItem> taken) = DropAndCollect();

            Assert.NotEmpty(taken);
            Assert.All(taken, item => Assert.Contains(item.Data, Gameplay.Game.Instance.Data.Perks));
        }
    }
}
