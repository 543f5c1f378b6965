/*
 * Checks the special rooms by rewriting the start map's tiles, then drives each room with scripted
 * input and reads both the screen text and the game's data. The constructor writes into the
 * StartMap asset's tile grid, so every test calls NewRun afterwards for its run to use that
 * layout. The deck edit in AtTheSecretDoorWith likewise comes before its NewRun. OfferedNames
 * pulls the reward names out of the screen text, and both the fortune teller and tumbler tests use
 * it.
 */
using System.Linq;
using Gameplay;
using Gameplay.Items.Settings;
using Gameplay.Rooms;
using Gameplay.Rooms.Settings;
using UnityEngine;
using Xunit;
using static Platforms.Runtime;

namespace Game.Tests
{
    /// <summary>
    /// The special rooms, beside floor 1's entrance in place of the shops: fortune teller above, perk
    /// tumbler below, Granny's lair (the secret boss door) to the left.
    /// </summary>
    public class SpecialRoomTests : PlayerSession
    {
        /// <summary>
        /// Prefix of a reward-name line in the screen text; the name follows it, so a line ending
        /// in "NameLabel: X" yields "X".
        /// </summary>
        private const string Offered = "RewardListParent/ItemRewardPrefab(Clone)/ItemDisplay/NameLabel: ";

        private static Gameplay.Game Game => Gameplay.Game.Instance;

        public SpecialRoomTests()
        {
            // Places the fortune teller above, the perk tumbler below and the secret door to the
            // left of the entrance in the array returned for StartMap.
            EMapTileType[,] tiles = AssetLoader.Get<MapSetting>("StartMap").MapTiles;
            (tiles[1, 1], tiles[1, 3], tiles[0, 2]) = (EMapTileType.FortuneTeller, EMapTileType.PerkReward, EMapTileType.GrannyLair);
        }

        private string[] OfferedNames()
        {
            // Keeps the lines holding the prefix and returns the trimmed text after its first
            // occurrence; an empty array means no reward is shown.
            return Screen().Split('\n').Where(l => l.Contains(Offered)).Select(l => l.Substring(l.IndexOf(Offered) + Offered.Length).Trim()).ToArray();
        }

        [Fact]
        public void FortuneTellerAcceptedGivesTheTakenCardAsAPerk()
        {
            Run(NewRun);
            // Accepting and confirming the choice grants fortune tokens before the card list
            // opens.
            Run("press UIUpButton", "wait 4", "click ChoiceUI/AcceptChoice", "wait 0.1", "click ChoiceUI/ConfirmButton", "wait 0.5");
            Assert.True(Game.Data.HasFortuneTokens);
            // Every card that can drop is offered once, in shuffled order.
            var cards = Configuration.Items.Where(i => i.Type == EPickupItemType.FortuneCard && !i.DontDrop);
            // Set equality checks which cards are offered, and the count check rules out
            // duplicates that a set would hide.
            Assert.True(cards.ToHashSet().SetEquals(Game.FortuneTellerUI.AvailableFortuneCards.Select(c => c.Setting)));
            Assert.Equal(cards.Count(), Game.FortuneTellerUI.AvailableFortuneCards.Count);
            // Taking the first card leads to a reward screen offering exactly one item, whose name
            // is kept for the perk check.
            Run("click FortuneCardList/ItemListParent/ItemPrefab(Clone)", "wait 0.1", "click FortuneTellerUI/TakeButton", "wait 3");
            string card = Assert.Single(OfferedNames());
            Run("click ItemRewardPrefab(Clone)", "wait 0.1", "click TakeButton", "wait 3");
            // The reward becomes a single fortune card perk whose name matches the offered one.
            Assert.Single(Game.Data.Perks, p => p.Setting.Type == EPickupItemType.FortuneCard && p.Setting.Name.ToString() == card);
            Assert.Contains("Game/MapUI/FloorLabel", Screen());
        }

        [Fact]
        public void FortuneTellerDeclinedGivesTheNoTokenPerk()
        {
            Run(NewRun);
            Run("press UIUpButton", "wait 4");
            // The ChoiceUI's Fiffy object must be active before any choice is made.
            Assert.True(Game.FortuneTellerUI.ChoiceUI.Fiffy.gameObject.activeInHierarchy);
            Run("click ChoiceUI/DeclineChoice", "wait 0.1", "click ChoiceUI/ConfirmButton", "wait 3");
            Assert.False(Game.Data.HasFortuneTokens);
            // Declining leaves no tokens and grants the no-token perk exactly once.
            Assert.Single(Game.Data.Perks, p => p.Setting == Configuration.NoTokenPerk);
            Assert.Contains("Game/MapUI/FloorLabel", Screen());
        }

        [Fact]
        public void TumblerOffersThePerksThatFellOutWithoutDuplicates()
        {
            Run(NewRun);
            Run("press UIDownButton", "wait 4", "click TumblerMachine/StartButton");
            // Polls every 0.05 s, at most 200 times (about 10 s), until the item label shows a
            // count starting with "1/". On timeout the loop just ends and the test goes on.
            for (int step = 0; step < 200 && !Screen().Contains("TumblerMachine/ItemLabel: 1/"); step++)
            {
                Run("wait 0.05");
            }
            Run("click TumblerMachine/LeaveButton", "wait 2");
            string[] offered = OfferedNames();
            // The offers fill the maximum choice count, and Distinct shows that none repeats.
            Assert.Equal(Game.Data.MaxPerkChoiceCount, offered.Length);
            Assert.Equal(offered.Length, offered.Distinct().Count());
        }

        [Fact]
        public void TumblerLeftBeforeStartStillOffersPerks()
        {
            Run(NewRun);
            Run("press UIDownButton", "wait 4", "click TumblerMachine/LeaveButton", "wait 2");
            // Leaving at once still yields a full set of offers.
            Assert.Equal(Game.Data.MaxPerkChoiceCount, OfferedNames().Length);
        }

        /// <summary>The first fighter starts with the given number of door keys as perks and walks to the secret door.</summary>
        private void AtTheSecretDoorWith(int doorItems)
        {
            // Takes the first doorItems door items in configuration order; if fewer exist, Take
            // returns only those.
            var perks = Configuration.Items.Where(i => i.Type == EPickupItemType.SecretDoorItem).Take(doorItems).ToList();
            // Replaces the KnightDeck starting perks with one of each; this must precede NewRun so
            // that the run starts with them.
            AssetLoader.Get<Gameplay.StartConfiguration>("KnightDeck").Perks = perks.Select(p => new Gameplay.StartItem { Item = p, Amount = 1 }).ToList();
            Run(NewRun);
            Run("press UILeftButton", "wait 4");
            // The door's active displays show exactly the held items, in the same order.
            Assert.Equal(perks, Game.SecretBossDoorUI.ItemDisplays.Where(d => d.gameObject.activeSelf).Select(d => d.Item.Setting).ToList());
        }

        [Fact]
        public void SecretDoorOpensToTheSecretBossWithThreeDoorItems()
        {
            AtTheSecretDoorWith(3);
            // Three items open the door into a GrannyFight tile that holds a Witch. The player's
            // turn banner shows, and the door items are consumed.
            Run("click SecretBossDoorUI/EnterDoorButton", "wait 8");
            Assert.Equal(EMapTileType.GrannyFight, Game.Data.MapData.CurrentMapTile.Type);
            Assert.Contains(Game.Data.MapData.CurrentMapTile.Enemies, e => e.name == "Witch");
            Assert.Contains("Game/StageChange/Text: Your turn", Screen());
            Assert.DoesNotContain(Game.Data.Perks, p => p.Setting.Type == EPickupItemType.SecretDoorItem);
        }

        [Fact]
        public void SecretDoorStaysShutWithTwoDoorItemsAndIsLeft()
        {
            AtTheSecretDoorWith(2);
            // Two items leave the enter button disabled. Clicking it anyway and then leaving
            // returns to the map without starting the fight.
            Assert.Contains("SecretBossDoorUI/EnterDoorButton [button, disabled]", Screen());
            Run("click SecretBossDoorUI/EnterDoorButton", "wait 8", "click SecretBossDoorUI/LeaveButton", "wait 3");
            Assert.Contains("Game/MapUI/FloorLabel", Screen());
            Assert.NotEqual(EMapTileType.GrannyFight, Game.Data.MapData.CurrentMapTile.Type);
        }
    }
}
