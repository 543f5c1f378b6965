using System;
using System.Linq;
using Gameplay;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Rooms;
using Platforms;
using Steamworks;
using UI;
using UI.TabbedPopup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A new run on floor 1's map: the backpack, the healing room's chest reward and the reward after
    /// the first fight, played through the player; and the rules of rerolls and drop weights.
    /// </summary>
    public class RewardTests
    {
        private readonly PlayerSession _run = new PlayerSession();
        private Gameplay.Game Game => Gameplay.Game.Instance;
        private double Coins => Game.GetCurrency(Runtime.Configuration.MainCurrency);

        public RewardTests()
        {
            _run.Run(PlayerSession.NewRun);
        }

        [Fact]
        public void BackpackShowsDeckAndStatsUntilClosed()
        {
            _run.Run("click BackpackButton", "wait 2");
            string deck = _run.Screen();
            Assert.Contains("DeckTabPrefab(Clone)/Items/TitleLabel: Items", deck);
            _run.Run("click DeckTabPrefab(Clone)/Items/SwitchButton");
            Assert.Contains("DeckTabPrefab(Clone)/Items/TitleLabel: Perks", _run.Screen());
            _run.Run("click PopupWindow/Tab2");
            Assert.Contains("StatsTabPrefab(Clone)/ItemsParent/ItemPrefab(Clone)/Label: Items per turn", _run.Screen());
            _run.Run("click PopupWindow/CloseButton", "wait 0.1");
            Assert.False(Game.PopupWindow.IsShown());
        }

        [Fact]
        public void HealingRoomChestGivesAnItemThatJoinsTheDeck()
        {
            _run.Run(PlayerSession.IntoFirstRoom);
            _run.WaitFor(() => PlayerSession.ClawReady);
            int deckSize = Game.Data.Items.Count;
            _run.MoveClawOver(Game.ClawMachine.CurrentItems.First(i => i.Data.Setting.name == "MysteryChest"));
            _run.Run("press DropClaw");
            _run.WaitFor(() => Game.PopupWindow.IsShown());
            Assert.InRange(Game.Dungeon.RewardItems.Count, 1, 3);
            // Each card lists its item's tags.
            string screen = _run.Screen();
            foreach (EItemTag tag in Game.Dungeon.RewardItems.SelectMany(i => i.Setting.Tags))
            {
                Assert.Contains("ItemRewardPrefab(Clone)/ItemDisplay/TagList/ListParent/TagPrefab(Clone): " + Utils.ExtensionMethods.ToLocalizedString(tag), screen);
            }
            foreach (string card in new[] { "ItemRewardPrefab(Clone)", "ItemRewardPrefab(Clone)#2", "ItemRewardPrefab(Clone)#3" }.Take(Game.Dungeon.RewardItems.Count))
            {
                _run.Run("click " + card, "wait 0.1");
            }
            _run.Run("click TakeButton", "wait 1");
            Assert.False(Game.PopupWindow.IsShown());
            Assert.Equal(deckSize + Game.Dungeon.RewardItems.Count, Game.Data.Items.Count);
            Assert.Empty(Game.Dungeon.RewardItems.Except(Game.Data.Items));
        }

        [Fact]
        public void FightRewardOffersThreeItemsAndRerollsDoubleInCostUntilRefused()
        {
            _run.Run(PlayerSession.IntoFirstFight);
            _run.PlayUntil(() => Game.PopupWindow.IsShown());
            ItemRewardSelectionTab tab = Game.PopupWindow.ContentParent.GetComponentInChildren<ItemRewardSelectionTab>();
            Assert.Equal(3, tab.Items.Count);
            double cost = Game.CalculateRerollCost(Runtime.Configuration.RerollCost);
            for (int rerolls = 1; Coins >= cost; rerolls++)
            {
                double coins = Coins;
                var offered = tab.Items;
                _run.Run("click RerollButton/Button", "wait 0.1");
                Assert.Equal(coins - cost, Coins);
                Assert.Empty(tab.Items.Select(i => i.Setting).Intersect(offered.Select(i => i.Setting)));
                cost = Game.CalculateRerollCost(Runtime.Configuration.RerollCost * Math.Pow(2, rerolls));
                Assert.Contains("RerollButton/CurrencyDisplay/AmountLabel: " + cost, _run.Screen());
            }
            double left = Coins;
            var kept = tab.Items;
            _run.Run("click RerollButton/Button", "wait 0.1");
            Assert.Equal(left, Coins);
            Assert.Equal(kept, tab.Items);
            int deckSize = Game.Data.Items.Count;
            _run.Run("click SkipButton", "wait 1");
            Assert.False(Game.PopupWindow.IsShown());
            Assert.Equal(deckSize, Game.Data.Items.Count);
        }

        /// <summary>
        /// A chosen item's tags raise the drop weight of items sharing them (base 20 for a normal item,
        /// times 1 + 0.5 * the share of top tags it carries) once the fortune tokens are given up;
        /// before that the fortune cards' tags take their place.
        /// </summary>
        [Fact]
        public void ChosenItemsWeighLaterDropsByTheirTags()
        {
            PickupItemSetting sword = Runtime.Configuration.Items.First(i => i.name == "Sword");
            PickupItemSetting bucket = Runtime.Configuration.Items.First(i => i.name == "Bucket");
            Game.Data.ItemTags.Clear();
            Game.RegisterChosenItem(sword);
            Assert.Equal(20f, sword.CalculateDropProbability());
            Game.Data.MadeFortuneTokenDecision = true;
            Game.Data.HasFortuneTokens = false;
            Assert.Equal(30f, sword.CalculateDropProbability());
            Assert.Equal(20f, sword.CalculateDropProbability(true, true));
            Assert.Equal(20f, bucket.CalculateDropProbability());
        }
    }
    /// <summary>
    /// Rewards on copies of the content that make them reach: a mystery claw machine as the first room,
    /// a boss of 1 health as the first fight with a fighter holding the reroll coupon, and the
    /// character panel's deck popup.
    /// </summary>
    public class RewardRoomTests
    {
        private PlayerSession _run;
        private Gameplay.Game Game => Gameplay.Game.Instance;

        /// <summary>A new run on a copy of the content with each (file, old, new) text replaced.</summary>
        private void NewRunOn(params (string, string, string)[] edits)
        {
            _run = new PlayerSession(assets: PlayerSession.ContentCopy(edits));
            _run.Run(PlayerSession.NewRun);
        }

        [Fact]
        public void MysteryClawMachineGivesWhatItsChestsHold()
        {
            NewRunOn(("Maps/StartMap.json", "\"Healing\"", "\"MysteryClawMachine\""),
                ("Config/GameConfiguration.json", "\"@HareRoom\",", ""),
                ("Rooms/MysteryRoom.json", "\"Amount\": 1}", "\"Amount\": 4}"),
                ("Rooms/MysteryRoom.json", "\"Amount\": 5}", "\"Amount\": 0}"),
                ("Rooms/MysteryRoom.json", "\"Amount\": 3", "\"Amount\": 0"));
            _run.Run(PlayerSession.IntoFirstRoom);
            Assert.Equal(EMapTileType.MysteryClawMachine, Game.Data.MapData.CurrentMapTile.Type);
            _run.PlayUntil(() => Game.PopupWindow.IsShown());
            var rewards = Game.PopupWindow.ContentParent.GetComponentInChildren<ItemRewardSelectionTab>().Items;
            Assert.Equal(Game.Dungeon.RewardItems.Take(3), rewards);
            Assert.All(rewards, r => Assert.True(r.Setting.Type == EPickupItemType.Perk || r.Setting.Rarity >= EItemRarity.Rare));
            Assert.DoesNotContain("Enums/EItemTag/", _run.Screen());
            for (int i = 1; i <= rewards.Count; i++)
            {
                _run.Run("click ItemRewardPrefab(Clone)" + (i > 1 ? "#" + i : ""), "wait 0.1");
            }
            _run.Run("click TakeButton", "wait 1");
            Assert.False(Game.PopupWindow.IsShown());
            Assert.Empty(rewards.Except(Game.Data.Items).Except(Game.Data.Perks));
        }

        /// <summary>From floor 1's map into the hare's room: takes the first key that fits, once the claw stands over it.</summary>
        private string TakeHareKey(Func<string, bool> fits)
        {
            _run.Run(PlayerSession.IntoFirstRoom);
            _run.WaitFor(() => PlayerSession.ClawReady);
            PickupItem key = Game.ClawMachine.CurrentItems.First(i => i.Data.Setting.IsHareLeQuinnKey && fits(i.Data.Setting.PersistentId));
            _run.MoveClawOver(key);
            _run.Run("press DropClaw");
            _run.WaitFor(() => !Game.ClawMachine.CurrentItems.Contains(key));
            return key.Data.Setting.PersistentId;
        }

        /// <summary>
        /// The hare's room in place of floor 1's rest rooms. On a first visit no key is the right one: the
        /// taken key is kept as used across a restart, and leaving picks the right one from the others,
        /// which rescues the hare on the next visit.
        /// </summary>
        [Fact]
        public void TheHaresRightKeyRescuesItAfterAWrongOneIsKeptAsUsed()
        {
            string content = PlayerSession.ContentCopy(("Maps/StartMap.json", "\"Healing\"", "\"MysteryClawMachine\""),
                ("Config/GameConfiguration.json", "\"@MysteryRoom\",", ""));
            SteamUserStats.Achievements.Clear();
            _run = new PlayerSession(assets: content);
            _run.Run(PlayerSession.NewRun);
            string wrong = TakeHareKey(k => true);
            _run.Run("wait 3", "click Game/ClawMachine/SkipTurnButton", "wait 3", "click Game/ClawMachine/SkipTurnButton");
            _run.WaitFor(() => Runtime.ProgressData.MatchingHareLeQuinnKey != null);
            // The claw may bring a neighbouring key along: each one taken is kept as used.
            string[] used = Runtime.ProgressData.UsedHareLeQuinnKeys.ToArray();
            Assert.Contains(wrong, used);
            _run.Run("quit");

            _run = new PlayerSession(keepData: true, assets: content);
            Assert.Equal(used, Runtime.ProgressData.UsedHareLeQuinnKeys);
            string right = Runtime.ProgressData.MatchingHareLeQuinnKey;
            Assert.DoesNotContain(right, used);
            _run.Run("click StartGameButton", "wait 0.1", "click SlotPrefab(Clone)#2", "wait 0.1");
            _run.Run(PlayerSession.NewRun[4..]);
            TakeHareKey(k => k == right);
            _run.WaitFor(() => SteamUserStats.Achievements.Contains("RescueHareLQuinn"));
            Assert.Contains("HareLQuinn", Runtime.ProgressData.UnlockedItemsGUIDs);
            Assert.Contains("RescueHareLQuinn", SteamUserStats.Achievements);
        }

        [Fact]
        public void BossGivesAPerkAndACouponMakesTheFirstRerollFree()
        {
            NewRunOn(("Maps/StartMap.json", "\"Fight\", \"Nothing\"", "\"Bossfight\", \"Nothing\""),
                ("Enemies/Dragon.json", "\"BaseHealth\": 80", "\"BaseHealth\": 1"),
                ("Fighters/Knight.json", "\"BaseHealth\": 50", "\"BaseHealth\": 500"),
                ("Fighters/Knight.json", "@KnightPerk", "@RerollCoupon"));
            _run.Run(PlayerSession.IntoFirstFight);
            Assert.Equal(EMapTileType.Bossfight, Game.Data.MapData.CurrentMapTile.Type);
            _run.PlayUntil(() => Game.PopupWindow.IsShown());
            ItemRewardSelectionTab tab = Game.PopupWindow.ContentParent.GetComponentInChildren<ItemRewardSelectionTab>();
            Assert.Equal(3, tab.Items.Count);
            Assert.All(tab.Items, p => Assert.Equal(EPickupItemType.Perk, p.Setting.Type));
            Assert.Contains("RerollButton/CurrencyDisplay/AmountLabel: 0", _run.Screen());
            double coins = Game.GetCurrency(Runtime.Configuration.MainCurrency);
            var offered = tab.Items;
            _run.Run("click RerollButton/Button", "wait 0.1");
            Assert.Equal(coins, Game.GetCurrency(Runtime.Configuration.MainCurrency));
            Assert.Empty(tab.Items.Select(i => i.Setting).Intersect(offered.Select(i => i.Setting)));
            Assert.Contains("RerollButton/CurrencyDisplay/AmountLabel: " + Game.CalculateRerollCost(Runtime.Configuration.PerkRerollCost), _run.Screen());
            // A second coupon would stack onto the first: another perk is taken.
            int pick = tab.Items.FindIndex(p => p.Setting.name != "RerollCoupon");
            PickupItemData perk = tab.Items[pick];
            _run.Run("click ItemRewardPrefab(Clone)" + (pick > 0 ? "#" + (pick + 1) : ""), "wait 0.1", "click TakeButton", "wait 1");
            Assert.False(Game.PopupWindow.IsShown());
            Assert.Contains(perk, Game.Data.Perks);
        }

        [Fact]
        public void CharacterPanelDeckPopupStaysOpenUntilClosed()
        {
            _run = new PlayerSession();
            _run.Run("click StartGameButton", "click SlotPrefab(Clone)", "wait 0.5");
            CharacterSelectionScreen screen = UnityEngine.Object.FindFirstObjectByType<CharacterSelectionScreen>();
            // The deck preview shows the Knight's four kinds of items on one page.
            Assert.Equal(4, screen.CharacterInfoPanel.Deck.Items.Count(i => i.gameObject.activeInHierarchy));
            Assert.DoesNotContain("Deck/NextPageButton", _run.Screen());
            _run.Run("wait 0.1", "press None", "wait 0.5");
            Assert.True(screen.CharacterInfoPanel.DeckPopup.IsShown());
            _run.Run("click DeckPopup/CloseButton", "wait 0.1");
            Assert.False(screen.CharacterInfoPanel.DeckPopup.IsShown());
        }
    }
}
