/*
 * Drives the floor-1 shops through scripted player input and checks the results in both the game's
 * data and the screen text. xUnit builds a new instance for every test, so each test starts from
 * the fresh run that the constructor begins. A test presses a direction to walk into one shop. It
 * then calls BuyAndRead, which picks the first item row and presses a shop button. Coins and items
 * are read from the static Game singleton before and after, and the tests compare those snapshots.
 */
using System.Linq;
using Gameplay.Items.Settings;
using Xunit;
using static Platforms.Runtime;

namespace Game.Tests
{
    /// <summary>
    /// The shops beside floor 1's entrance (shredder above, upgrade smith below, alchemist left), each
    /// bought from until the 10 starting coins run short.
    /// </summary>
    public class ShopTests : PlayerSession
    {
        /// <summary>
        /// Evaluated on every access instead of cached, so each test reads the singleton of its own
        /// run.
        /// </summary>
        private static Gameplay.Game Game => Gameplay.Game.Instance;

        /// <summary>
        /// The tests assume a new run starts with 10 of this currency; for example, the smith test
        /// expects 10 minus the upgrade cost after one purchase.
        /// </summary>
        private double Coins => Game.GetCurrency(Configuration.MainCurrency);

        /// <summary>
        /// Picks the first item row of the given shop, then clicks the named button under that
        /// shop. It waits 0.1 s after each click so the UI settles before the screen is captured.
        /// The screen is returned even to callers that ignore it.
        /// </summary>
        private string BuyAndRead(string ui, string button)
        {
            Run($"click Game/{ui}/Inventory/ItemListParent/ItemPrefab(Clone)", "wait 0.1", $"click Game/{ui}/{button}/Button", "wait 0.1");
            return Screen();
        }

        public ShopTests()
        {
            Run(NewRun);
        }

        [Fact]
        public void ShredderRemovesAnItemPerPriceUntilTheCoinsRunShort()
        {
            // Up leads to the shredder; the 4 s wait lets the room transition finish before
            // anything is clicked.
            Run("press UIUpButton", "wait 4");
            int items = Game.Data.Items.Count;
            BuyAndRead("RecycleUI", "BuyButton");
            BuyAndRead("RecycleUI", "BuyButton");
            // Each purchase removes one item, and two purchases use up all 10 starting coins.
            Assert.Equal(items - 2, Game.Data.Items.Count);
            Assert.Equal(0, Coins);
            // A third attempt with no coins left finds the button disabled and leaves the item
            // count unchanged.
            string screen = BuyAndRead("RecycleUI", "BuyButton");
            Assert.Contains("Game/RecycleUI/BuyButton/Button [button, disabled]", screen);
            Assert.Equal(items - 2, Game.Data.Items.Count);
            // Finishing returns to the map, recognised by its floor label in the screen text.
            Run("click Game/RecycleUI/FinishButton", "wait 3");
            Assert.Contains("Game/MapUI/FloorLabel", Screen());
        }

        [Fact]
        public void UpgradeSmithUpgradesAnItemForItsPrice()
        {
            Run("press UIDownButton", "wait 4");
            string screen = BuyAndRead("UpgradeUI", "BuyButton");
            // Exactly one item is upgraded, and the first row is expected to be the starting
            // Sword, renamed with a plus.
            Assert.Equal("Sword+", Assert.Single(Game.Data.Items, i => i.HasBeenUpgraded).GetName());
            // The price comes from the game itself, so this check follows any change in the
            // upgrade cost.
            Assert.Equal(10 - Game.CalculateUpgradeCost(), Coins);
            // The remaining coins are not enough for a second upgrade: the button is disabled and
            // there is still only one upgraded item.
            screen = BuyAndRead("UpgradeUI", "BuyButton");
            Assert.Contains("Game/UpgradeUI/BuyButton/Button [button, disabled]", screen);
            Assert.Single(Game.Data.Items, i => i.HasBeenUpgraded);
        }

        [Fact]
        public void AlchemistTransmutesOneItemAndRegistersItOnce()
        {
            // With nothing picked, the Transmute button is hidden with its preview: a click costs nothing.
            Run("press UILeftButton", "wait 4", "click TransmuteButton/Button", "wait 0.1");
            // Zero coins spent confirms that the blind click bought nothing.
            Assert.Equal(10, Coins);
            // Baselines for the transmute are the Wood items, the Swords and the DealDamage tag
            // count. TryGetValue leaves tags at 0 when the tag is absent.
            ItemMaterialSetting wood = Configuration.ItemMaterials.First(m => m.name == "Wood");
            int swords = Game.Data.Items.Count(i => i.Setting.name == "Sword");
            int woods = Game.Data.Items.Count(i => i.Material == wood);
            Game.Data.ItemTags.TryGetValue(EItemTag.DealDamage, out int tags);
            BuyAndRead("AlchemistUI", "TransmutePreviewParent/TransmuteButton");
            // One item turns to Wood without changing how many Swords exist, and the DealDamage
            // tag is counted exactly once more.
            Assert.Equal(woods + 1, Game.Data.Items.Count(i => i.Material == wood));
            Assert.Equal(swords, Game.Data.Items.Count(i => i.Setting.name == "Sword"));
            Assert.Equal(tags + 1, Game.Data.ItemTags[EItemTag.DealDamage]);
            // The picked row stays picked, its preview shown again.
            Run("click Game/AlchemistUI/TransmutePreviewParent/TransmuteButton/Button", "wait 0.1");
            string screen = Screen();
            // Even so, the button is disabled after one transmute, and the click leaves the Wood
            // count where it was.
            Assert.Contains("Game/AlchemistUI/TransmutePreviewParent/TransmuteButton/Button [button, disabled]", screen);
            Assert.Equal(woods + 1, Game.Data.Items.Count(i => i.Material == wood));
        }

        [Fact]
        public void TheMapGoesOnPastTheAlchemist()
        {
            // Leaves the alchemist, then moves up and right on the map, landing in a room that
            // shows the shredder's finish button.
            Run("press UILeftButton", "wait 4", "click Game/AlchemistUI/FinishButton", "wait 3", "press UIUpButton", "wait 1", "press UIRightButton", "wait 4");
            Assert.Contains("Game/RecycleUI/FinishButton", Screen());
        }
    }
}
