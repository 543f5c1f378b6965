using System;
using System.Globalization;
using System.Linq;
using Gameplay;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Platforms;
using UI.TabbedPopup;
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
        private ClawMachine Machine => Game.ClawMachine;
        private double Coins => Game.GetCurrency(Runtime.Configuration.MainCurrency);

        public RewardTests()
        {
            _run.Run(PlayerSession.NewRun);
        }

        /// <summary>Moves the ready claw over the item and drops it.</summary>
        private void DropOn(PickupItem item)
        {
            float distance = item.transform.position.x - Machine.CurrentClaw.Slider.position.x;
            string seconds = (Math.Abs(distance) / Machine.CurrentClaw.Data.Setting.HorizontalSpeed / UnityEngine.Time.timeScale).ToString(CultureInfo.InvariantCulture);
            _run.Run((distance > 0 ? "hold UIRightButton " : "hold UILeftButton ") + seconds, "press DropClaw");
        }

        private bool ClawReady => Machine.CurrentClaw != null && Machine.CurrentClaw.SpawnMovementDone && Machine.ClawMachineBox != null;

        private void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
            {
                _run.Run("wait 0.1");
            }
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
            WaitFor(() => ClawReady);
            int deckSize = Game.Data.Items.Count;
            DropOn(Machine.CurrentItems.First(i => i.Data.Setting.name == "MysteryChest"));
            WaitFor(() => Game.PopupWindow.IsShown());
            Assert.InRange(Game.Dungeon.RewardItems.Count, 1, 3);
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
            _run.Run("press UIRightButton", "wait 1", "press UIDownButton", "wait 4");
            for (int step = 0; step < 3000 && !Game.PopupWindow.IsShown(); step++)
            {
                _run.Run("wait 0.1");
                if (ClawReady)
                {
                    PickupItem sword = Machine.CurrentItems.Where(i => i.Data.Setting.name == "Sword")
                        .OrderBy(i => Math.Abs(i.transform.position.x - Machine.CurrentClaw.Slider.position.x)).FirstOrDefault();
                    PickupItem target = sword ?? Machine.CurrentItems.FirstOrDefault();
                    if (target != null)
                    {
                        DropOn(target);
                    }
                    else
                    {
                        _run.Run("click Game/ClawMachine/SkipTurnButton");
                    }
                    _run.Run("wait 3");
                }
            }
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
}
