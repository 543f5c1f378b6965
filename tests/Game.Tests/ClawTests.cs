/*
 * Exercises the claw machine end to end. Each test opens a run through
 * PlayerSession.EnterRoomWithClaw and passes the claw to use, an optional flag for the fight room,
 * and edits, each naming a data file, a piece of its JSON and the text put in its place. Some
 * tests also pass extra claws. Each test then drives the run with input scripts passed to Run
 * ("press", "hold", "click", "wait" in seconds). Most tests aim the claw at a chosen item, call
 * DropAndCollect, and check the items it reports as taken and the item data it reports as
 * conveyed. Machine and Coins read the global Game.Instance, so they always belong to the run the
 * current test opened.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gameplay;
using Gameplay.Claws;
using Gameplay.Enemies;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The claw turn, played by the player's input in the first room (a healing claw room) or the
    /// first fight, with the claw given to the run as its default claw: over an item it carries it
    /// into the target box and onto the conveyor, over empty space it collects nothing; skipping the
    /// turn, each claw type, the enemy's claw, the claw timer and the machine's liquids.
    /// </summary>
    public class ClawTests
    {
        /// <summary>
        /// Set first by every test; xUnit makes a new instance of the class for each test, so no
        /// run carries over between tests.
        /// </summary>
        private PlayerSession _run;
        private static ClawMachine Machine => Gameplay.Game.Instance.ClawMachine;

        /// <summary>
        /// Read from the current claw's slider, so it throws once the turn has no claw, as after a
        /// skip.
        /// </summary>
        private float ClawX => Machine.CurrentClaw.Slider.position.x;

        /// <summary>
        /// The run's main-currency balance; tests read it just before a drop and compare it
        /// afterwards, since a collected coin raises it.
        /// </summary>
        private static double Coins => Gameplay.Game.Instance.Data.Currencies[Platforms.Runtime.Configuration.MainCurrency];

        [Fact]
        public void ClawDroppedOverAnItemCarriesItOntoTheConveyor()
        {
            _run = PlayerSession.EnterRoomWithClaw("NormalClaw");
            // Candidates must lie strictly between the box's limits and must not be filler; the
            // nearest to the claw is chosen, and First() throws if none qualifies.
            float left = Machine.ClawMachineBox.LeftLimit.position.x, right = Machine.ClawMachineBox.RightLimit.position.x;
            PickupItem target = Machine.CurrentItems
                .Where(i => i.Data.Setting.Type != EPickupItemType.Filler && i.transform.position.x > left && i.transform.position.x < right)
                .OrderBy(i => Math.Abs(i.transform.position.x - ClawX)).First();
            _run.MoveClawOver(target);

            (List<PickupItemData> conveyed, List<PickupItem> taken) = _run.DropAndCollect();

            // The target must be both grabbed from the cabinet (taken) and sent on (its data
            // conveyed).
            Assert.Contains(target, taken);
            Assert.Contains(target.Data, conveyed);
        }

        [Fact]
        public void ClawDroppedOverEmptySpaceCollectsNothing()
        {
            _run = PlayerSession.EnterRoomWithClaw("NormalClaw");
            // Empties the claw's column, so the drop has nothing below it.
            _run.ClearClawColumn();

            (List<PickupItemData> conveyed, List<PickupItem> taken) = _run.DropAndCollect();

            Assert.Empty(taken);
            Assert.Empty(conveyed);
        }

        [Fact]
        public void MagnetOverAMetalItemPullsOnlyMetalIntoTheChute()
        {
            _run = PlayerSession.EnterRoomWithClaw("MagnetClaw");
            float left = Machine.ClawMachineBox.LeftLimit.position.x, right = Machine.ClawMachineBox.RightLimit.position.x;
            // The highest coin within the claw's reach is the nearest to the magnet.
            PickupItem coin = Machine.CurrentItems.Where(i => i.Data.Setting.name == "Coin" && i.transform.position.x > left && i.transform.position.x < right)
                .OrderByDescending(i => i.transform.position.y).First();
            _run.MoveClawOver(coin);
            // Read after the move and before the drop, so only what this drop brings in changes
            // it.
            double coins = Coins;

            (List<PickupItemData> _, List<PickupItem> taken) = _run.DropAndCollect();

            Assert.NotEmpty(taken);
            // Only Metal may come in, and the rise in Coins shows that the coin reached the chute.
            Assert.All(taken, item => Assert.Equal("Metal", item.Data.Material.name));
            Assert.True(Coins > coins);
        }

        [Fact]
        public void MagnetOverEmptySpaceCollectsNothing()
        {
            _run = PlayerSession.EnterRoomWithClaw("MagnetClaw");
            _run.ClearClawColumn();
            // Metal beside the column could slide into the magnet's field while it descends: none is left.
            foreach (PickupItem metal in Machine.CurrentItems.Where(i => i.Data.Material.name == "Metal").ToList())
            {
                // DestroyItem is a coroutine, so it has to run on the machine; the short wait
                // below lets the removals finish before the balance is read.
                Machine.StartCoroutine(Machine.DestroyItem(metal, false));
            }
            _run.Run("wait 0.1");
            double coins = Coins;

            (List<PickupItemData> conveyed, List<PickupItem> taken) = _run.DropAndCollect();

            Assert.Empty(taken);
            Assert.Empty(conveyed);
            // An unchanged balance means no coin reached the chute.
            Assert.Equal(coins, Coins);
        }

        [Fact]
        public void AntiGravityWithASidewaysPullDropsItemsIntoTheChute()
        {
            // The edit changes the x part of the AntiGravityClaw's Gravity from 0 to 6, so the
            // items are pulled sideways as well as lifted.
            _run = PlayerSession.EnterRoomWithClaw("AntiGravityClaw", edits: new[] { ("Claws/AntiGravityClaw.json", "\"Gravity\": {\"x\": 0,", "\"Gravity\": {\"x\": 6,") });
            // Captured before the press, because the drop moves every item; this list is what
            // DropAndCollect is given to compare against.
            List<PickupItem> before = Machine.CurrentItems.ToList();
            _run.Run("press DropClaw", "wait 1");
            // While gravity is turned, every item has left the floor.
            Assert.All(Machine.CurrentItems, item => Assert.True(item.transform.position.y > 1f));

            (List<PickupItemData> conveyed, List<PickupItem> taken) = _run.DropAndCollect(before);

            // More than one item taken shows the pull moved several items, not only one under the
            // claw.
            Assert.True(taken.Count > 1);
            Assert.NotEmpty(conveyed);
        }

        /// <summary>Turns an aiming claw's rotator to the angle: left turns it up on the right side (90 degrees a second).</summary>
        private void TurnTo(UnityEngine.Transform rotator, float aim)
        {
            // Maps the rotator's z angle from 0..360 into -180..180: 350 gives (350 + 180) % 360 -
            // 180 = -10.
            float Angle() => (rotator.localEulerAngles.z + 180f) % 360f - 180f;
            // A first coarse hold lasts as long as the angle needs at 90 degrees a second: aim 45
            // holds left for 0.5 s. InvariantCulture keeps the decimal point whatever the
            // machine's culture.
            _run.Run((aim > 0 ? "hold UILeftButton " : "hold UIRightButton ") + (Math.Abs(aim) / 90f).ToString(CultureInfo.InvariantCulture), "wait 1");
            // Then up to 20 single presses, each followed by half a second, until the angle is
            // within 1 degree; if it never gets there, the loop just ends.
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
            // The simulated shot's speed is BallLaunchSpeed divided by the ball's mass, and the
            // shot starts half a unit from the slider along the aim.
            float speed = claw.Config.BallLaunchSpeed / claw.Ball.Rigidbody.mass;
            // Tries aims from -60 to 60 degrees in 0.25-degree steps, 481 aims in all.
            for (float angle = -60f; angle <= 60f; angle += 0.25f)
            {
                // Angle 0 points straight down and a positive angle tips toward +x: 30 degrees
                // gives (0.5, -0.866).
                UnityEngine.Vector2 dir = new UnityEngine.Vector2(MathF.Sin(angle * MathF.PI / 180f), -MathF.Cos(angle * MathF.PI / 180f));
                UnityEngine.Vector2 from = claw.Slider.position + dir * 0.5f;
                // Steps the flight in 2 ms slices for up to 2 s along from + v·t + g·t²/2, using
                // Physics2D.gravity.
                for (float t = 0f; t < 2f; t += 0.002f)
                {
                    UnityEngine.Vector2 p = from + dir * speed * t + UnityEngine.Physics2D.gravity * (t * t / 2f);
                    // A hit is any item whose centre is nearer than its collider radius plus the
                    // ball's radius; the first match in CurrentItems order wins.
                    PickupItem hit = Machine.CurrentItems.FirstOrDefault(i => ((UnityEngine.Vector2)i.transform.position - p).magnitude < i.Data.Setting.CircleColliderRadius + claw.Ball.Collider.radius);
                    // The flight ends at the first hit or below y = 0, and the aim counts only if
                    // that first hit is the target, so a shot blocked by another item is dropped.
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
            _run = PlayerSession.EnterRoomWithClaw("SlingshotClaw");
            SlingshotClaw claw = (SlingshotClaw)Machine.CurrentClaw;
            (PickupItem coin, List<float> aims) = Machine.CurrentItems.Where(i => i.Data.Setting.Type == EPickupItemType.Filler)
                .Select(i => (i, ClearShots(claw, i))).OrderByDescending(c => c.Item2.Count).First();
            // Uses the middle clear aim, so TurnTo stopping within 1 degree still hits: aims
            // 10..20 in 0.25 steps are 41 aims, and index 20 is 15 degrees.
            TurnTo(claw.Rotator, aims[aims.Count / 2]);
            double coins = Coins;

            (List<PickupItemData> _, List<PickupItem> taken) = _run.DropAndCollect();

            Assert.Contains(coin, taken);
            Assert.True(Coins > coins);
        }

        [Fact]
        public void PropellerBlowsTheItemItIsAimedAtIntoTheChute()
        {
            // The chute's wall ends at the floor, so an item blown along the floor falls in.
            _run = PlayerSession.EnterRoomWithClaw("PropellerClaw", edits: new[] { ("Boxes/ClawMachineBox.json", "\"name\": \"Divider\",\n   \"position\": {\"x\": 2.15, \"y\": 0.75", "\"name\": \"Divider\",\n   \"position\": {\"x\": 2.15, \"y\": -1.5") });
            PropellerClaw claw = (PropellerClaw)Machine.CurrentClaw;
            PickupItem target = Machine.CurrentItems.OrderBy(i => i.transform.position.x).Last();
            UnityEngine.Vector2 toTarget = (UnityEngine.Vector2)target.transform.position - claw.Slider.position;
            // The target must lie more than half a unit right of the slider, so the aim below is
            // positive and TurnTo holds the left button.
            Assert.True(toTarget.x > 0.5f);
            // Atan2(x, -y) measures from straight down, as ClearShots does: a target 1 right and 1
            // below gives 45 degrees.
            TurnTo(claw.Rotator, MathF.Atan2(toTarget.x, -toTarget.y) * 180f / MathF.PI);
            // Items more than 2.5 units left of the target; none of them may be taken.
            List<PickupItem> elsewhere = Machine.CurrentItems.Where(i => i.transform.position.x < target.transform.position.x - 2.5f).ToList();

            (List<PickupItemData> _, List<PickupItem> taken) = _run.DropAndCollect();

            Assert.Contains(target, taken);
            Assert.Empty(taken.Intersect(elsewhere));
        }

        [Fact]
        public void AKeyTakenInARestRoomBecomesAPerkForTheSecretDoor()
        {
            // The rest room with the keys (from floor 2 on) is floor 1's first room.
            _run = PlayerSession.EnterRoomWithClaw("NormalClaw", edits: new[] { ("Rooms/KeyRoom.json", "\"MinFloor\": 2", "\"MinFloor\": 1"),
                ("Rooms/HealingRoom.json", "\"DefaultLiquid\"", "\"FloorSpawnSetting\": {\"DontSpawn\": true}, \"DefaultLiquid\"") });
            float left = Machine.ClawMachineBox.LeftLimit.position.x, right = Machine.ClawMachineBox.RightLimit.position.x;
            // Keys are the SecretDoorItem items; the nearest one inside the limits is chosen.
            PickupItem key = Machine.CurrentItems.Where(i => i.Data.Setting.Type == EPickupItemType.SecretDoorItem && i.transform.position.x > left && i.transform.position.x < right)
                .OrderBy(i => Math.Abs(i.transform.position.x - ClawX)).First();
            _run.MoveClawOver(key);
            // Only keys are left in the claw's column.
            _run.ClearClawColumn(i => i.Data.Setting.Type == EPickupItemType.SecretDoorItem);

            (List<PickupItemData> _, List<PickupItem> taken) = _run.DropAndCollect();

            Assert.NotEmpty(taken);
            // Each taken key's data must now be one of the run's perks.
            Assert.All(taken, item => Assert.Contains(item.Data, Gameplay.Game.Instance.Data.Perks));
        }
        [Fact]
        public void SkipButtonEndsTheTurnWithoutCollecting()
        {
            _run = PlayerSession.EnterRoomWithClaw("NormalClaw");
            // The skip button shows while the player has the turn.
            Assert.True(Machine.SkipTurnButton.gameObject.activeSelf);

            _run.Run("click SkipTurnButton", "wait 0.1");

            Assert.Null(Machine.CurrentClaw);
            Assert.False(Machine.SkipTurnButton.gameObject.activeSelf);
            // Even given every item still in the cabinet, DropAndCollect reports nothing conveyed,
            // and the screen then shows the floor map's label.
            Assert.Empty(_run.DropAndCollect(Machine.CurrentItems.ToList()).Conveyed);
            Assert.Contains("Game/MapUI/FloorLabel", _run.Screen());
        }

        [Theory]
        [InlineData("HarpoonClaw")]
        [InlineData("StickyCaneClaw")]
        [InlineData("TentacleClaw")]
        public void ClawDroppedOverAnItemCollectsFromTheCabinet(string clawName)
        {
            _run = PlayerSession.EnterRoomWithClaw(clawName);
            // Unlike the tests above, the target is not limited to the box's limits.
            float x = Machine.CurrentClaw.Slider.position.x;
            PickupItem target = Machine.CurrentItems.Where(i => i.Data.Setting.Type != EPickupItemType.Filler)
                .OrderBy(i => Math.Abs(i.transform.position.x - x)).First();
            // The data of every item in the cabinet before the drop; everything conveyed must come
            // from it.
            List<PickupItemData> inCabinet = Machine.CurrentItems.Select(i => i.Data).ToList();
            _run.MoveClawOver(target);

            List<PickupItemData> conveyed = _run.DropAndCollect().Conveyed;

            Assert.NotEmpty(conveyed);
            Assert.All(conveyed, data => Assert.Contains(data, inCabinet));
        }

        [Fact]
        public void HarpoonShotOverEmptySpaceCollectsNothing()
        {
            _run = PlayerSession.EnterRoomWithClaw("HarpoonClaw");
            _run.ClearClawColumn();

            Assert.Empty(_run.DropAndCollect().Conveyed);
        }

        /// <summary>Fight rooms hold one bandit, whose attacks run claw grab, stab, claw grab, taunt.</summary>
        private static readonly (string, string, string)[] BanditGrabsFirst =
        {
            ("Rooms/FightRoom.json", "{\"Difficulty\": \"Easy\", \"SpawnChance\": 1.0},\n  {\"Difficulty\": \"Easy\", \"SpawnChance\": 0.5}",
                "{\"Difficulty\": \"Medium\", \"SpawnChance\": 1.0}"),
            ("Enemies/Bandit.json", "\"AttackName\": \"Stab\"", "\"AttackName\": \"Grab\", \"EnemyAbilities\": [{\"Ability\": {\"ClawItems\": {\"Enabled\": true, \"Target\": \"Self\", \"EnemyClaw\": \"@NormalClaw\"}}}]}, {\"AttackName\": \"Stab\""),
        };

        [Fact]
        public void EnemyWithAClawAttackTakesItemsFromTheCabinet()
        {
            // Single() below requires exactly one enemy in the room.
            _run = PlayerSession.EnterRoomWithClaw("NormalClaw", true, BanditGrabsFirst);
            Enemy bandit = Gameplay.Game.Instance.Dungeon.Enemies.Single();
            Assert.Equal("Bandit", bandit.EnemyData.Setting.name);
            List<PickupItem> before = Machine.CurrentItems.ToList();

            // The player skips each turn; the enemy claw starts over a random start point and may
            // grab nothing there, so the bandit has up to two grabs (turns one and three).
            for (int i = 0; i < 600 && before.All(Machine.CurrentItems.Contains); i++)
            {
                if (Machine.SkipTurnButton.gameObject.activeSelf)
                {
                    _run.Run("click SkipTurnButton");
                }
                _run.Run("wait 0.1");
            }

            // At least one item is gone, and the collected-item display has nothing still moving.
            Assert.Contains(before, item => !Machine.CurrentItems.Contains(item));
            Assert.Empty(Machine.CollectedItemDisplay.MovingItems);
        }

        [Fact]
        public void EachClawOfTheTurnComesInOrder()
        {
            // The names after the edits are further claws for the turn; TentacleClaw is expected
            // to come up after them.
            _run = PlayerSession.EnterRoomWithClaw("HarpoonClaw", true, BanditGrabsFirst, "HarpoonClaw", "TentacleClaw");
            Gameplay.Claws.Claw first = Machine.CurrentClaw;

            _run.Run("press DropClaw");
            // A claw that hangs after its drop is interrupted by a second press, as the player may.
            for (int i = 0; i < 600 && (Machine.CurrentClaw == first || Machine.CurrentClaw == null || !Machine.CurrentClaw.SpawnMovementDone); i++)
            {
                // On every fiftieth step (every 5 s) the drop is pressed again while the first
                // claw is still current.
                _run.Run(i % 50 == 49 && Machine.CurrentClaw == first ? "press DropClaw" : "wait 0.1");
            }

            // The first claw may still be leaving the box (its despawn runs beside the next round).
            Assert.True(first == null || first.HasDropped);
            // Waits up to 5 s for the skip button, which shows once a claw is ready for the
            // player.
            for (int i = 0; i < 50 && !Machine.SkipTurnButton.gameObject.activeSelf; i++)
            {
                _run.Run("wait 0.1");
            }
            // Instantiated objects carry the "(Clone)" suffix, so the name identifies the
            // TentacleClaw prefab.
            Assert.Equal("TentacleClawPrefab(Clone)", Machine.CurrentClaw.name);
            Assert.True(Machine.SkipTurnButton.gameObject.activeSelf);
        }

        [Fact]
        public void ClawTimerFromAPerkDropsTheClawWhenItRunsOut()
        {
            // No shipped perk has the claw timer effect: the knight's perk gets one of 20 seconds.
            _run = PlayerSession.EnterRoomWithClaw("NormalClaw", true, new[] { ("Fighters/KnightPerk.json", "\"UseCharacterPerkImage\": true,",
                "\"UseCharacterPerkImage\": true, \"SpecialPerkEffects\": [{\"SpecialEffect\": \"ClawTimer\", \"ClawTimer\": {\"$type\": \"Gameplay.Values.Number, Game\", \"Value\": 20}}],") });
            Gameplay.Claws.Claw first = Machine.CurrentClaw;
            _run.Run("wait 0.1");
            Assert.True(Machine.ClawTimer.gameObject.activeSelf);
            Assert.False(first.HasDropped);

            // Untouched, the claw drops by itself within the timer's 20 seconds of game time.
            _run.Run("wait " + (20 / UnityEngine.Time.timeScale).ToString(CultureInfo.InvariantCulture), "wait 0.2");

            // A destroyed claw compares equal to null, so that also counts as having dropped.
            Assert.True(first == null || first.HasDropped);
        }

        /// <summary>The knight's perk fills the healing room's machine with the given liquid at its first turn.</summary>
        private static (string, string, string) RoomLiquid(string liquid) => ("Fighters/KnightPerk.json", "\"UseCharacterPerkImage\": true,",
            "\"UseCharacterPerkImage\": true, \"SpecialPerkEffects\": [{\"SpecialEffect\": \"SpecialRewardRoomClaw\", \"RewardRoomClaw\": \"@NormalClaw\", \"RewardRoomLiquid\": \"@" + liquid + "\"}],");

        [Fact]
        public void LiquidInTheMachineGivesItsEffectToTheItemsInIt()
        {
            _run = PlayerSession.EnterRoomWithClaw("NormalClaw", false, new[] { RoomLiquid("Acid") });
            // Half a second lets the liquid fill the machine and act on the items.
            _run.Run("wait 0.5");

            Assert.Equal("Acid", Machine.ClawMachineBox.WaterLevel.GetLiquid().name);
            Assert.True(Machine.ClawMachineBox.WaterLevel.GetWaterLevel() > 0.9f);
            Assert.Contains(Machine.CurrentItems, i => i.Data.ActiveEffects.Any(e => e.Setting.name == "Shrunk"));
        }

        [Fact]
        public void LiquidThatReplacesItemsKeepsTheirCollidersWhenItSaysSo()
        {
            // Acid now replaces items with Pebbles and keeps their colliders, and Pebbles' own
            // radius becomes 0.2, so a kept collider shows as any radius other than 0.2.
            _run = PlayerSession.EnterRoomWithClaw("NormalClaw", false, new[]
            {
                RoomLiquid("Acid"),
                ("Liquids/Acid.json", "\"Effect\": \"ApplyItemEffect\",", "\"Effect\": \"ReplaceItems\", \"ItemReplacement\": \"@Pebbles\", \"KeepItemColliders\": true,"),
                ("Items/Pebbles.json", "\"CircleColliderRadius\": 0.35", "\"CircleColliderRadius\": 0.2"),
            });
            _run.Run("wait 0.5");

            List<PickupItem> replaced = Machine.CurrentItems.Where(i => i.Data.Setting.name == "Pebbles").ToList();
            Assert.NotEmpty(replaced);
            Assert.All(replaced, i => Assert.NotEqual(0.2f, ((UnityEngine.CircleCollider2D)i.MainCollider).radius));
        }

        [Fact]
        public void StackedItemEffectKeepsItsModificationsWhenAnotherSourceAddsToIt()
        {
            // Each sword gives the items around it a stackable effect that changes their physics material.
            _run = PlayerSession.EnterRoomWithClaw("NormalClaw", true, new[]
            {
                ("Physics/Bouncy.json", "", "{\"$type\": \"UnityEngine.PhysicsMaterial2D, Stubs\", \"name\": \"Bouncy\"}"),
                ("ItemEffects/Shrunk.json", "\"ItemModifications\": [", "\"Stackable\": true, \"ItemModifications\": [{\"$type\": \"Gameplay.Abilities.ItemEffects.ChangePhysicsMaterial, Game\", \"NewMaterial\": \"@Bouncy\"},"),
                ("Items/Sword.json", "\"Rarity\": \"Normal\",", "\"Rarity\": \"Normal\", \"ProximityEffects\": [{\"ItemEffect\": {\"Enabled\": true, \"Radius\": {\"$type\": \"Gameplay.Values.Number, Game\", \"Value\": 20}, \"Effect\": \"@Shrunk\", \"Target\": {\"TargetType\": \"AllItems\"}}}],"),
            });
            _run.Run("wait 0.5");

            // Only items with Shrunk applied more than once count; each must still carry the
            // Bouncy material.
            List<PickupItem> stacked = Machine.CurrentItems.Where(i => i.Data.ActiveEffects.Any(e => e.Setting.name == "Shrunk" && e.Count > 1)).ToList();
            Assert.NotEmpty(stacked);
            Assert.All(stacked, i => Assert.Equal("Bouncy", i.RigidBody.sharedMaterial.name));
        }
    }
}
