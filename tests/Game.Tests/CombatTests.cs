/*
 * Drives a fresh run through PlayerSession into floor 1's fight room, then checks combat either by
 * letting the session play until the fight ends or by calling the fighter's and enemies'
 * coroutines directly. xUnit makes a new class instance for each test, so the constructor gives
 * every test its own new run. Play starts one coroutine on the Dungeon and then waits half a
 * second of game time, so the assertions after it assume the coroutine has finished by then. Most
 * rule tests first set enemies to 100 health and 0 block, so the damage dealt can be read as 100
 * minus the health left. CombatNpcTests instead starts from an edited content copy and stops in
 * the first room.
 */
using System;
using System.Collections;
using System.Linq;
using Gameplay;
using Gameplay.Abilities;
using Gameplay.Abilities.StatusEffects;
using Gameplay.Enemies;
using Gameplay.Items;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A new run walked from floor 1's map into its fight room (right, down): fights played out with the
    /// claw, and the rules that decide damage, block and status effects checked on the room's combatants.
    /// </summary>
    public class CombatTests
    {
        /// <summary>
        /// One session per test instance. Every helper and test drives input through it.
        /// </summary>
        private readonly PlayerSession _run = new PlayerSession();
        /// <summary>
        /// Read from the game singleton on each use rather than cached, so it always names the
        /// current run's dungeon.
        /// </summary>
        private Dungeon Dungeon => Gameplay.Game.Instance.Dungeon;

        public CombatTests()
        {
            // The order matters: IntoFirstFight walks the map of the run that NewRun has just
            // started.
            _run.Run(PlayerSession.NewRun);
            _run.Run(PlayerSession.IntoFirstFight);
        }

        /// <summary>
        /// The coroutine runs on the Dungeon component. If it needs more than the 0.5 s wait, the
        /// caller's assertions would read a half-finished state.
        /// </summary>
        private void Play(IEnumerator routine)
        {
            Dungeon.StartCoroutine(routine);
            _run.Run("wait 0.5");
        }

        /// <summary>
        /// Ends a fight either way: no enemy list, an empty list, or a fighter below 1 health.
        /// Tests that need a win check Enemies and Health afterwards.
        /// </summary>
        private bool FightOver => Dungeon.Enemies == null || Dungeon.Enemies.Count == 0 || Gameplay.Game.Instance.Data.Fighter.Health < 1;

        [Fact]
        public void SwordsFromTheClawWinTheFightAndTheEnemyPaysCoins()
        {
            // Confirms that the constructor's route really ended in the fight room.
            Assert.Equal("FightRoom", Dungeon.CurrentRoom.Setting.name);
            // The balance before the fight, compared after the payout.
            double coins = Gameplay.Game.Instance.GetCurrency(Platforms.Runtime.Configuration.MainCurrency);
            // The two assertions that follow tell a win apart from a loss, since FightOver accepts
            // both.
            _run.PlayUntil(() => FightOver);
            Assert.Empty(Dungeon.Enemies);
            Assert.True(Gameplay.Game.Instance.Data.Fighter.Health > 0);
            // The coins are paid halfway through the death animation, after the enemy has left the list.
            _run.Run("wait 3");
            Assert.True(Gameplay.Game.Instance.GetCurrency(Platforms.Runtime.Configuration.MainCurrency) > coins);
            // The reward tab's title is on screen once the fight is won.
            Assert.Contains("RewardSelectionTabPrefab(Clone)/TitleText", _run.Screen());
        }

        [Fact]
        public void ACollectedItemIsUsedOnceAndComesBackOnce()
        {
            // At the fastest game speed most frames run two fixed steps, each seeing the item in the target box.
            Platforms.Runtime.Settings.ActiveSettings.Speed = Platforms.Settings.GameSpeed.Ultra;
            // How many copies of each item kind the run owns. This count is the most copies of
            // that kind the machine may hold at once.
            var deck = Gameplay.Game.Instance.Data.Items.GroupBy(i => i.Setting).ToDictionary(g => g.Key, g => g.Count());
            ClawMachine machine = Gameplay.Game.Instance.ClawMachine;
            _run.Run("wait 0.1");
            // The grab is scripted only once the claw can take input.
            _run.WaitFor(() => PlayerSession.ClawReady);
            // First throws if no Dumbbell is in the machine, so the test relies on the starting
            // deck putting one there.
            PickupItem dumbbell = machine.CurrentItems.First(i => i.Data.Setting.name == "Dumbbell");
            _run.MoveClawOver(dumbbell);
            _run.Run("press DropClaw");
            // Unity's equality reports a destroyed object as null, so this waits until the grabbed
            // dumbbell is gone.
            _run.WaitFor(() => dumbbell == null);
            _run.Run("wait 5");
            // Strength of exactly 1 shows the dumbbell's effect landed once, even with two fixed
            // steps per frame.
            Assert.Equal(1, Dungeon.Fighter.Data.Strength);
            _run.PlayUntil(() =>
            {
                // This is checked at every step of play. A group exists only when its count is at
                // least 1, so the real check is the upper bound: an item that came back twice
                // would exceed the deck's count. Kinds not in the deck are skipped.
                Assert.All(machine.CurrentItems.GroupBy(i => i.Data.Setting).Where(g => deck.ContainsKey(g.Key)), g => Assert.InRange(g.Count(), 1, deck[g.Key]));
                return FightOver;
            });
        }

        [Fact]
        public void BlockAbsorbsDamageFirstUnlessArmorIsIgnored()
        {
            Enemy enemy = Dungeon.Enemies[0];
            // Max health is raised too so that 100 health is valid and no hit here can kill.
            enemy.Data.MaxHealth = enemy.Data.Health = 100;
            enemy.Data.Block = 5;
            // Trace: 12 against 5 block leaves block at 0 and takes the other 7 from health, so
            // 100 becomes 93.
            Play(enemy.GetAttacked(Dungeon.Fighter, 12, false, true, false, new System.Random(1)));
            Assert.Equal(0, enemy.Data.Block);
            Assert.Equal(93, enemy.Data.Health);

            enemy.Data.Block = 5;
            // With the first flag set, the 5 block is left untouched and health falls from 93 to
            // 90.
            Play(enemy.GetAttacked(Dungeon.Fighter, 3.5, true, true, false, new System.Random(1)));
            Assert.Equal(5, enemy.Data.Block);
            Assert.Equal(90, enemy.Data.Health);
        }

        [Fact]
        public void PoisonHurtsPerStackThroughBlockAtTurnEndAndLosesAStack()
        {
            Enemy enemy = Dungeon.Enemies[0];
            // The status effect is looked up by asset name. The same setting object is used to
            // count stacks afterwards.
            StatusEffectSetting poison = AssetLoader.Get<StatusEffectSetting>("Poison");
            enemy.Data.MaxHealth = enemy.Data.Health = 100;
            enemy.Data.Block = 10;
            // Three stacks go on while the enemy holds 10 block, so the next step shows whether
            // block shields poison.
            Play(enemy.ApplyStatusEffect(Dungeon.Fighter, poison, 3, new System.Random(1), true));
            Assert.Equal(3, enemy.GetStatusEffectCount(poison));

            // Trace at turn end: 3 stacks take 3 health (100 to 97), block stays 10, and one stack
            // is used up (3 to 2).
            Play(enemy.ExecuteStatusEffects(AbilityTriggerType.OnTurnEnd, new System.Random(1)));
            Assert.Equal(97, enemy.Data.Health);
            Assert.Equal(10, enemy.Data.Block);
            Assert.Equal(2, enemy.GetStatusEffectCount(poison));
        }

        [Fact]
        public void AWhistleCallsAPupThatBitesAtTurnEnd()
        {
            // Every enemy is reset because the test does not fix which one the pup bites.
            foreach (Enemy enemy in Dungeon.Enemies)
            {
                enemy.Data.MaxHealth = enemy.Data.Health = 100;
                enemy.Data.Block = 0;
            }
            Play(Dungeon.Fighter.Use(AssetLoader.Get<Gameplay.Items.Settings.PickupItemSetting>("Whistle").GenerateData(), new System.Random(1)));
            // Assert.Single also fails if the whistle called more than one pet.
            Assert.Equal("Pup", Assert.Single(Dungeon.Pets).PetData.Setting.name);

            Play(Dungeon.PlayerTurnEnd());
            // Health lost is summed over all enemies, so the bite counts whichever enemy it hit.
            Assert.Equal(2, Dungeon.Enemies.Sum(e => 100 - e.Data.Health));
        }

        /// <summary>
        /// Builds fresh item data from the named setting on each call.
        /// </summary>
        private Gameplay.Items.Data.PickupItemData Item(string name) => AssetLoader.Get<Gameplay.Items.Settings.PickupItemSetting>(name).GenerateData();

        /// <summary>The enemies' health lost to one item the fighter uses (enemies at 100 health, no block).</summary>
        private double DamageOf(string item)
        {
            // Fighter block and status effects are left as they are, so a caller can set them up
            // before measuring a hit.
            foreach (Enemy enemy in Dungeon.Enemies)
            {
                enemy.Data.MaxHealth = enemy.Data.Health = 100;
                enemy.Data.Block = 0;
            }
            // A fixed seed keeps any random choice in the item repeatable.
            Play(Dungeon.Fighter.Use(Item(item), new System.Random(1)));
            // Summing covers items that hit several enemies.
            return Dungeon.Enemies.Sum(e => 100 - e.Data.Health);
        }

        [Fact]
        public void StrengthAddsToEachHit()
        {
            // Strength 3 is added to the sword's hit of 4 before the multiplier. With a multiplier
            // of 1 the expected damage is 7.
            Dungeon.Fighter.Data.Strength = 3;
            double damage = DamageOf("Sword");
            Assert.Equal(Math.Round((4 + 3) * Gameplay.Game.Instance.Data.DamageMultiplier), damage);
        }

        [Fact]
        public void WeakTakesTwentyPercentPerStackOffTheHitRoundedAtDelivery()
        {
            // Two stacks of Weak go on the fighter itself, the one who attacks.
            Play(Dungeon.Fighter.ApplyStatusEffect(Dungeon.Fighter, AssetLoader.Get<StatusEffectSetting>("Weak"), 2, new System.Random(1), true));
            double damage = DamageOf("Sword");
            // A single rounding after the full product: with a multiplier of 1, 4 × 0.6 = 2.4
            // rounds to 2.
            Assert.Equal(Math.Round(4 * 0.6 * Gameplay.Game.Instance.Data.DamageMultiplier), damage);
        }

        [Fact]
        public void AShieldAddsBlockThatAShieldBashDealsAsDamage()
        {
            Dungeon.Fighter.Data.Block = 0;
            // Block starts at 0, so the 4 afterwards comes from the shield alone.
            Play(Dungeon.Fighter.Use(Item("Shield"), new System.Random(1)));
            Assert.Equal(4, Dungeon.Fighter.Data.Block);
            // DamageOf does not reset the fighter's block, so the bash deals the 4 block the
            // shield just gave, times the multiplier.
            Assert.Equal(Math.Round(4 * Gameplay.Game.Instance.Data.DamageMultiplier), DamageOf("ShieldBash"));
        }

        [Fact]
        public void TheOverviewShowsTheClickedEnemy()
        {
            Enemy enemy = Dungeon.Enemies[0];
            // The enemy is clicked by its scene path after the overview opens. The short waits let
            // each click take effect.
            _run.Run("click Game/DungeonOverviewButton", "wait 0.1", "click " + Player.GamePlayer.PathOf(enemy.gameObject), "wait 0.1");
            Assert.Contains("DungeonOverview/NameLabel: " + enemy.EnemyData.Setting.Name, _run.Screen());
        }

        [Fact]
        public void APetCalledWhileTheOverviewIsOpenShowsNothingWhenClicked()
        {
            // The overview is opened before the pet exists, which is the order this test covers.
            _run.Run("click Game/DungeonOverviewButton", "wait 0.1");
            Play(Dungeon.Fighter.Use(Item("Whistle"), new System.Random(1)));
            // The log of the click must hold no exception, and the overview must not switch to the
            // pet.
            Assert.DoesNotContain("[Exception]", _run.RunLogged("click Pup", "wait 0.1"));
            Assert.DoesNotContain("DungeonOverview/NameLabel", _run.Screen());
        }

        [Fact]
        public void HoverShowsTooltipsAndAnItemsDetailsExplainItsTerms()
        {
            Enemy enemy = Dungeon.Enemies[0];
            // Hovering shows a tooltip titled with the enemy's name.
            _run.Run("hover " + Player.GamePlayer.PathOf(enemy.gameObject));
            Assert.Contains("MouseToolTip/Title: " + enemy.EnemyData.Setting.Name, _run.Screen());
            _run.Run("click Game/ClawMachineOverviewButton", "wait 0.1");
            // FindIndex counts from 0, while the "#n" suffix of repeated list entries counts from
            // 1.
            int dumbbell = Gameplay.Game.Instance.ClawMachineOverview.Items.Items.FindIndex(i => i.Item.Setting.name == "Dumbbell") + 1;
            _run.Run("click ClawMachineOverview/Items/ItemListParent/ItemPrefab(Clone)#" + dumbbell, "click ClawMachineOverview/ItemDisplay/ShowDetailsButton", "wait 0.1");
            string screen = _run.Screen();
            Assert.Contains("ItemDetails/ItemDisplay/NameLabel: Dumbbell", screen);
            // The details list explains Strength, a term the dumbbell uses.
            Assert.Contains("ItemDetails/TooltipExplanation/ListParent/EntryPrefab(Clone)/NameLabel: Strength", screen);
        }
    }

    /// <summary>
    /// The first room on floor 1's map (a healing room) with a content copy in which the croupier stands
    /// in it and speaks: the speech bubble.
    /// </summary>
    public class CombatNpcTests
    {
        private readonly PlayerSession _run;

        public CombatNpcTests()
        {
            // The tuple names the room file, a text in it, and the text that replaces it. The
            // replacement puts NPC and speech-bubble entries in front of the room's DefaultLiquid
            // entry.
            _run = new PlayerSession(assets: PlayerSession.ContentCopy(("Rooms/HealingRoom.json", "\"DefaultLiquid\"",
                "\"NPC\": \"@Croupier\", \"NPCSpeechBubbleImage\": \"Sprite:SpeechHeal\", \"DefaultLiquid\"")));
            _run.Run(PlayerSession.NewRun);
            // Only the first room is entered. The fight route is not needed here.
            _run.Run(PlayerSession.IntoFirstRoom);
        }

        [Fact]
        public void TheCroupierSpeaksInTheRoom()
        {
            UI.SpeechBubbleDisplay bubble = Player.GamePlayer.Find("HealthBarParent/SpeechBubblePrefab(Clone)").GetComponent<UI.SpeechBubbleDisplay>();
            Assert.Equal(Gameplay.Game.Instance.Dungeon.CurrentRoom.Setting.NPCSpeechBubbleImage, bubble.Content.sprite);
            // Without this check, a room with no image and a bubble with no sprite would pass the
            // equality.
            Assert.NotNull(bubble.Content.sprite);
        }
    }
}
