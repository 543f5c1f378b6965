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
        private void EnterRoomWithClaw(string clawName, bool fight = false, string assets = null, params string[] fightClaws)
        {
            _run = new PlayerSession(assets: assets);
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
            List<PickupItemData> inCabinet = _machine.CurrentItems.Select(i => i.Data).ToList();
            _run.MoveClawOver(target);
            _run.Run("press DropClaw");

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

        /// <summary>
        /// EnterRoomWithClaw on a copy of the shipped content with the given text edits (file, old
        /// text, new text; no old text: a new file).
        /// </summary>
        private void EnterOnContent((string File, string Old, string New)[] edits, string clawName, bool fight, params string[] fightClaws)
        {
            EnterRoomWithClaw(clawName, fight, PlayerSession.ContentCopy(edits), fightClaws);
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
            EnterOnContent(BanditGrabsFirst, "NormalClaw", true);
            Enemy bandit = Gameplay.Game.Instance.Dungeon.Enemies.Single();
            Assert.Equal("Bandit", bandit.EnemyData.Setting.name);
            List<PickupItem> before = _machine.CurrentItems.ToList();

            // The player skips each turn; the enemy claw starts over a random start point and may
            // grab nothing there, so the bandit has up to two grabs (turns one and three).
            for (int i = 0; i < 600 && before.All(_machine.CurrentItems.Contains); i++)
            {
                if (_machine.SkipTurnButton.gameObject.activeSelf)
                {
                    _run.Run("click SkipTurnButton");
                }
                _run.Run("wait 0.1");
            }

            Assert.Contains(before, item => !_machine.CurrentItems.Contains(item));
            Assert.Empty(_machine.CollectedItemDisplay.MovingItems);
        }

        [Fact]
        public void EachClawOfTheTurnComesInOrder()
        {
            EnterOnContent(BanditGrabsFirst, "HarpoonClaw", true, "HarpoonClaw", "TentacleClaw");
            Gameplay.Claws.Claw first = _machine.CurrentClaw;

            _run.Run("press DropClaw");
            // A claw that hangs after its drop is interrupted by a second press, as the player may.
            for (int i = 0; i < 600 && (_machine.CurrentClaw == first || _machine.CurrentClaw == null || !_machine.CurrentClaw.SpawnMovementDone); i++)
            {
                _run.Run(i % 50 == 49 && _machine.CurrentClaw == first ? "press DropClaw" : "wait 0.1");
            }

            // The first claw may still be leaving the box (its despawn runs beside the next round).
            Assert.True(first == null || first.HasDropped);
            for (int i = 0; i < 50 && !_machine.SkipTurnButton.gameObject.activeSelf; i++)
            {
                _run.Run("wait 0.1");
            }
            Assert.Equal("TentacleClawPrefab(Clone)", _machine.CurrentClaw.name);
            Assert.True(_machine.SkipTurnButton.gameObject.activeSelf);
        }

        [Fact]
        public void ClawTimerFromAPerkDropsTheClawWhenItRunsOut()
        {
            // No shipped perk has the claw timer effect: the knight's perk gets one of 20 seconds.
            EnterOnContent(new[] { ("Fighters/KnightPerk.json", "\"UseCharacterPerkImage\": true,",
                "\"UseCharacterPerkImage\": true, \"SpecialPerkEffects\": [{\"SpecialEffect\": \"ClawTimer\", \"ClawTimer\": {\"$type\": \"Gameplay.Values.Number, Game\", \"Value\": 20}}],") },
                "NormalClaw", true);
            Gameplay.Claws.Claw first = _machine.CurrentClaw;
            _run.Run("wait 0.1");
            Assert.True(_machine.ClawTimer.gameObject.activeSelf);
            Assert.False(first.HasDropped);

            // Untouched, the claw drops by itself within the timer's 20 seconds of game time.
            _run.Run("wait " + (20 / UnityEngine.Time.timeScale).ToString(CultureInfo.InvariantCulture), "wait 0.2");

            Assert.True(first == null || first.HasDropped);
        }

        /// <summary>The knight's perk fills the healing room's machine with the given liquid at its first turn.</summary>
        private static (string, string, string) RoomLiquid(string liquid) => ("Fighters/KnightPerk.json", "\"UseCharacterPerkImage\": true,",
            "\"UseCharacterPerkImage\": true, \"SpecialPerkEffects\": [{\"SpecialEffect\": \"SpecialRewardRoomClaw\", \"RewardRoomClaw\": \"@NormalClaw\", \"RewardRoomLiquid\": \"@" + liquid + "\"}],");

        [Fact]
        public void LiquidInTheMachineGivesItsEffectToTheItemsInIt()
        {
            EnterOnContent(new[] { RoomLiquid("Acid") }, "NormalClaw", false);
            _run.Run("wait 0.5");

            Assert.Equal("Acid", _machine.ClawMachineBox.WaterLevel.GetLiquid().name);
            Assert.True(_machine.ClawMachineBox.WaterLevel.GetWaterLevel() > 0.9f);
            Assert.Contains(_machine.CurrentItems, i => i.Data.ActiveEffects.Any(e => e.Setting.name == "Shrunk"));
        }

        [Fact]
        public void LiquidThatReplacesItemsKeepsTheirCollidersWhenItSaysSo()
        {
            EnterOnContent(new[]
            {
                RoomLiquid("Acid"),
                ("Liquids/Acid.json", "\"Effect\": \"ApplyItemEffect\",", "\"Effect\": \"ReplaceItems\", \"ItemReplacement\": \"@Pebbles\", \"KeepItemColliders\": true,"),
                ("Items/Pebbles.json", "\"CircleColliderRadius\": 0.35", "\"CircleColliderRadius\": 0.2"),
            }, "NormalClaw", false);
            _run.Run("wait 0.5");

            List<PickupItem> replaced = _machine.CurrentItems.Where(i => i.Data.Setting.name == "Pebbles").ToList();
            Assert.NotEmpty(replaced);
            Assert.All(replaced, i => Assert.NotEqual(0.2f, ((UnityEngine.CircleCollider2D)i.MainCollider).radius));
        }

        [Fact]
        public void StackedItemEffectKeepsItsModificationsWhenAnotherSourceAddsToIt()
        {
            // Each sword gives the items around it a stackable effect that changes their physics material.
            EnterOnContent(new[]
            {
                ("Physics/Bouncy.json", "", "{\"$type\": \"UnityEngine.PhysicsMaterial2D, Stubs\", \"name\": \"Bouncy\"}"),
                ("ItemEffects/Shrunk.json", "\"ItemModifications\": [", "\"Stackable\": true, \"ItemModifications\": [{\"$type\": \"Gameplay.Abilities.ItemEffects.ChangePhysicsMaterial, Game\", \"NewMaterial\": \"@Bouncy\"},"),
                ("Items/Sword.json", "\"Rarity\": \"Normal\",", "\"Rarity\": \"Normal\", \"ProximityEffects\": [{\"ItemEffect\": {\"Enabled\": true, \"Radius\": {\"$type\": \"Gameplay.Values.Number, Game\", \"Value\": 20}, \"Effect\": \"@Shrunk\", \"Target\": {\"TargetType\": \"AllItems\"}}}],"),
            }, "NormalClaw", true);
            _run.Run("wait 0.5");

            List<PickupItem> stacked = _machine.CurrentItems.Where(i => i.Data.ActiveEffects.Any(e => e.Setting.name == "Shrunk" && e.Count > 1)).ToList();
            Assert.NotEmpty(stacked);
            Assert.All(stacked, i => Assert.Equal("Bouncy", i.RigidBody.sharedMaterial.name));
        }
    }
}
