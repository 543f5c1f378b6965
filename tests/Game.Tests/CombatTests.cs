using System;
using System.Collections;
using System.IO;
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
        private readonly PlayerSession _run = new PlayerSession();
        private Dungeon Dungeon => Gameplay.Game.Instance.Dungeon;

        public CombatTests()
        {
            _run.Run(PlayerSession.NewRun);
            _run.Run("press UIRightButton", "wait 1", "press UIDownButton", "wait 4");
        }

        private void Play(IEnumerator routine)
        {
            Dungeon.StartCoroutine(routine);
            _run.Run("wait 0.5");
        }

        private bool FightOver => Dungeon.Enemies == null || Dungeon.Enemies.Count == 0 || Gameplay.Game.Instance.Data.Fighter.Health < 1;

        [Fact]
        public void SwordsFromTheClawWinTheFightAndTheEnemyPaysCoins()
        {
            ClawMachine machine = Gameplay.Game.Instance.ClawMachine;
            Assert.Equal("FightRoom", Dungeon.CurrentRoom.Setting.name);
            double coins = Gameplay.Game.Instance.GetCurrency(Platforms.Runtime.Configuration.MainCurrency);
            for (int step = 0; step < 3000 && !FightOver; step++)
            {
                _run.Run("wait 0.1");
                if (machine.CurrentClaw == null || !machine.CurrentClaw.SpawnMovementDone || machine.ClawMachineBox == null)
                {
                    continue;
                }
                float x = machine.CurrentClaw.Slider.position.x;
                PickupItem sword = machine.CurrentItems.Where(i => i.Data.Setting.name == "Sword").OrderBy(i => Math.Abs(i.transform.position.x - x)).FirstOrDefault();
                if (sword != null)
                {
                    _run.MoveClawOver(sword);
                }
                _run.Run("press DropClaw", "wait 3");
            }
            Assert.Empty(Dungeon.Enemies);
            Assert.True(Gameplay.Game.Instance.Data.Fighter.Health > 0);
            // The coins are paid halfway through the death animation, after the enemy has left the list.
            _run.Run("wait 3");
            Assert.True(Gameplay.Game.Instance.GetCurrency(Platforms.Runtime.Configuration.MainCurrency) > coins);
            Assert.Contains("RewardSelectionTabPrefab(Clone)/TitleText", _run.Screen());
        }

        [Fact]
        public void EnemiesAttackUntilTheFighterFallsAndTheRunIsOver()
        {
            Gameplay.Game.Instance.Data.Fighter.Health = 3;
            for (int turn = 0; turn < 40 && !FightOver; turn++)
            {
                _run.Run("click Game/ClawMachine/SkipTurnButton", "wait 3");
            }
            Assert.Equal(0, Gameplay.Game.Instance.Data.Fighter.Health);
            _run.Run("wait 5");
            Assert.True(Gameplay.Game.Instance.GameOverScreen.IsShown());
        }

        [Fact]
        public void BlockAbsorbsDamageFirstUnlessArmorIsIgnored()
        {
            Enemy enemy = Dungeon.Enemies[0];
            enemy.Data.MaxHealth = enemy.Data.Health = 100;
            enemy.Data.Block = 5;
            Play(enemy.GetAttacked(Dungeon.Fighter, 12, false, true, false, new System.Random(1)));
            Assert.Equal(0, enemy.Data.Block);
            Assert.Equal(93, enemy.Data.Health);

            enemy.Data.Block = 5;
            Play(enemy.GetAttacked(Dungeon.Fighter, 3.5, true, true, false, new System.Random(1)));
            Assert.Equal(5, enemy.Data.Block);
            Assert.Equal(90, enemy.Data.Health);
        }

        [Fact]
        public void PoisonHurtsPerStackThroughBlockAtTurnEndAndLosesAStack()
        {
            Enemy enemy = Dungeon.Enemies[0];
            StatusEffectSetting poison = AssetLoader.Get<StatusEffectSetting>("Poison");
            enemy.Data.MaxHealth = enemy.Data.Health = 100;
            enemy.Data.Block = 10;
            Play(enemy.ApplyStatusEffect(Dungeon.Fighter, poison, 3, new System.Random(1), true));
            Assert.Equal(3, enemy.GetStatusEffectCount(poison));

            Play(enemy.ExecuteStatusEffects(AbilityTriggerType.OnTurnEnd, new System.Random(1)));
            Assert.Equal(97, enemy.Data.Health);
            Assert.Equal(10, enemy.Data.Block);
            Assert.Equal(2, enemy.GetStatusEffectCount(poison));
        }

        [Fact]
        public void AWhistleCallsAPupThatBitesAtTurnEnd()
        {
            foreach (Enemy enemy in Dungeon.Enemies)
            {
                enemy.Data.MaxHealth = enemy.Data.Health = 100;
                enemy.Data.Block = 0;
            }
            Play(Dungeon.Fighter.Use(AssetLoader.Get<Gameplay.Items.Settings.PickupItemSetting>("Whistle").GenerateData(), new System.Random(1)));
            Assert.Equal("Pup", Assert.Single(Dungeon.Pets).PetData.Setting.name);

            Play(Dungeon.PlayerTurnEnd());
            Assert.Equal(2, Dungeon.Enemies.Sum(e => 100 - e.Data.Health));
        }

        private Gameplay.Items.Data.PickupItemData Item(string name) => AssetLoader.Get<Gameplay.Items.Settings.PickupItemSetting>(name).GenerateData();

        /// <summary>The enemies' health lost to one item the fighter uses (enemies at 100 health, no block).</summary>
        private double DamageOf(string item)
        {
            foreach (Enemy enemy in Dungeon.Enemies)
            {
                enemy.Data.MaxHealth = enemy.Data.Health = 100;
                enemy.Data.Block = 0;
            }
            Play(Dungeon.Fighter.Use(Item(item), new System.Random(1)));
            return Dungeon.Enemies.Sum(e => 100 - e.Data.Health);
        }

        [Fact]
        public void StrengthAddsToEachHit()
        {
            Dungeon.Fighter.Data.Strength = 3;
            double damage = DamageOf("Sword");
            Assert.Equal(Math.Round((4 + 3) * Gameplay.Game.Instance.Data.DamageMultiplier), damage);
        }

        [Fact]
        public void WeakTakesTwentyPercentPerStackOffTheHitRoundedAtDelivery()
        {
            Play(Dungeon.Fighter.ApplyStatusEffect(Dungeon.Fighter, AssetLoader.Get<StatusEffectSetting>("Weak"), 2, new System.Random(1), true));
            double damage = DamageOf("Sword");
            Assert.Equal(Math.Round(4 * 0.6 * Gameplay.Game.Instance.Data.DamageMultiplier), damage);
        }

        [Fact]
        public void AShieldAddsBlockThatAShieldBashDealsAsDamage()
        {
            Dungeon.Fighter.Data.Block = 0;
            Play(Dungeon.Fighter.Use(Item("Shield"), new System.Random(1)));
            Assert.Equal(4, Dungeon.Fighter.Data.Block);
            Assert.Equal(Math.Round(4 * Gameplay.Game.Instance.Data.DamageMultiplier), DamageOf("ShieldBash"));
        }

        [Fact]
        public void TheOverviewShowsHealthRoundedUpAsTheHealthBarDoes()
        {
            Enemy enemy = Dungeon.Enemies[0];
            enemy.Data.Health = 10.8;
            _run.Run("click Game/DungeonOverviewButton", "wait 0.1", "click " + Player.GamePlayer.PathOf(enemy.gameObject), "wait 0.1");
            string screen = _run.Screen();
            Assert.Contains("DungeonOverview/NameLabel: " + enemy.EnemyData.Setting.Name, screen);
            Assert.Contains("DungeonOverview/EffectList/EffectItemPrefab(Clone)/AmountLabel: 11", screen);
        }

        [Fact]
        public void APetCalledWhileTheOverviewIsOpenShowsNothingWhenClicked()
        {
            _run.Run("click Game/DungeonOverviewButton", "wait 0.1");
            Play(Dungeon.Fighter.Use(Item("Whistle"), new System.Random(1)));
            TextWriter error = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try
            {
                _run.Run("click Pup", "wait 0.1");
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.DoesNotContain("[Exception]", log.ToString());
            Assert.DoesNotContain("DungeonOverview/NameLabel", _run.Screen());
        }

        [Fact]
        public void HoverShowsTooltipsAndAnItemsDetailsExplainItsTerms()
        {
            Enemy enemy = Dungeon.Enemies[0];
            _run.Run("hover " + Player.GamePlayer.PathOf(enemy.gameObject));
            Assert.Contains("MouseToolTip/Title: " + enemy.EnemyData.Setting.Name, _run.Screen());
            _run.Run("click Game/ClawMachineOverviewButton", "wait 0.1");
            string screen = "";
            for (int page = 0; page < 10 && !screen.Contains("ItemDetails/ItemDisplay/NameLabel: Dumbbell"); page++)
            {
                _run.Run("press UICancel", "wait 0.1", "click ClawMachineOverview/Items/NextPageButton", "wait 0.1");
                _run.Run("click ClawMachineOverview/Items/ItemListParent/ItemPrefab(Clone)", "click ClawMachineOverview/ItemDisplay/ShowDetailsButton", "wait 0.1");
                screen = _run.Screen();
            }
            Assert.Contains("ItemDetails/TooltipExplanation/ListParent/EntryPrefab(Clone)/NameLabel: Strength", screen);
        }
    }

    /// <summary>
    /// The first room on floor 1's map (a healing room) with a content copy in which the croupier stands
    /// in it and speaks: the speech bubble, and the chest's reward cards with their tags.
    /// </summary>
    public class CombatNpcTests
    {
        private readonly PlayerSession _run;

        public CombatNpcTests()
        {
            _run = new PlayerSession(assets: PlayerSession.ContentCopy(("Rooms/HealingRoom.json", "\"DefaultLiquid\"",
                "\"NPC\": \"@Croupier\", \"NPCSpeechBubbleImage\": \"Sprite:SpeechHeal\", \"DefaultLiquid\"")));
            _run.Run(PlayerSession.NewRun);
            _run.Run(PlayerSession.IntoFirstRoom);
        }

        [Fact]
        public void TheCroupierSpeaksInTheRoom()
        {
            UI.SpeechBubbleDisplay bubble = Player.GamePlayer.Find("HealthBarParent/SpeechBubblePrefab(Clone)").GetComponent<UI.SpeechBubbleDisplay>();
            Assert.Equal(Gameplay.Game.Instance.Dungeon.CurrentRoom.Setting.NPCSpeechBubbleImage, bubble.Content.sprite);
            Assert.NotNull(bubble.Content.sprite);
        }

        [Fact]
        public void TheChestsRewardCardsListTheItemsTags()
        {
            ClawMachine machine = Gameplay.Game.Instance.ClawMachine;
            for (int i = 0; i < 300 && (machine.CurrentClaw == null || !machine.CurrentClaw.SpawnMovementDone || machine.ClawMachineBox == null); i++)
            {
                _run.Run("wait 0.1");
            }
            _run.MoveClawOver(machine.CurrentItems.First(i => i.Data.Setting.name == "MysteryChest"));
            _run.Run("press DropClaw");
            for (int i = 0; i < 300 && !Gameplay.Game.Instance.PopupWindow.IsShown(); i++)
            {
                _run.Run("wait 0.1");
            }
            string screen = _run.Screen();
            Assert.NotEmpty(Gameplay.Game.Instance.Dungeon.RewardItems);
            foreach (Gameplay.Items.Settings.EItemTag tag in Gameplay.Game.Instance.Dungeon.RewardItems.SelectMany(i => i.Setting.Tags))
            {
                Assert.Contains("ItemRewardPrefab(Clone)/ItemDisplay/TagList/ListParent/TagPrefab(Clone): " + Utils.ExtensionMethods.ToLocalizedString(tag), screen);
            }
        }
    }
}
