// The engine player's part: builders of the two scenes the game loads by name, in place of the engine's scene files.
using System;
using System.Linq;
using Gameplay;
using Gameplay.Claws;
using Gameplay.Items;
using Platforms;
using Rewired.Integration.UnityUI;
using UI;
using UI.TabbedPopup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Creates only the root objects of each scene and wires what two objects must share or what
    /// carries geometry; every other reference is the stand-in's blank placeholder.
    /// </summary>
    public static class Scenes
    {
        public static void BuildStartScene()
        {
            BuildRuntime();
            GameObject menu = new GameObject("StartMenu");
            StartMenu startMenu = menu.AddComponent<StartMenu>();
            CharacterSelectionScreen characterSelection = Child<CharacterSelectionScreen>(menu, "CharacterSelectionScreen");
            Placeholders.Fill(menu, characterSelection);
            HideScreens(menu);
            Hide(startMenu.WelcomePopup);
            // The character panel's three tabs are one toggle group, each showing its own panel.
            CharacterInformationPanel panel = characterSelection.CharacterInfoPanel;
            Reparent(panel.DeckPanel, panel.LoreText, panel.PerkText, panel.Deck);
            Reparent(panel.HighscorePanel, panel.HighscoreDisplay);
            Reparent(panel.RewardPanel, panel.RewardText, panel.Rewards);
            ExposedButton[] tabs = { panel.DeckToggle, panel.HighscoreToggle, panel.RewardToggle };
            foreach (ExposedButton tab in tabs)
            {
                tab.ToggleGroup.AddRange(tabs);
            }
            // The deck popup's one tab slot: the deck.
            AddTabSlots(panel.DeckPopup, 1);
            // The character screen is the navigation layer its deck popup and list focus check for.
            UnityEngine.Object.Destroy(characterSelection.Layer.gameObject);
            characterSelection.Layer = MakeLayer(characterSelection);
            // The skin popup reads the pick from its own item list's selection group.
            ItemSelectionPopup skins = characterSelection.FighterDisplay.SkinSelectionPopup;
            skins.SelectionGroup = skins.ItemList.SelectionGroup;
            // The paw screen's three slots (as many paws as a daily challenge's run carries) show while paws are
            // unlocked; its popup reads the pick from its own item list's selection group.
            LuckyPawSelectionScreen paws = characterSelection.DifficultySelectionScreen.LuckyPawSelectionScreen;
            paws.LuckyPawSlots.AddRange(Slots<ItemSelectionButton>(paws.PawDisplay, "PawSlot", 3));
            paws.ItemSelectionPopup.SelectionGroup = paws.ItemSelectionPopup.ItemList.SelectionGroup;
            // A locked fighter's unlock text is part of what the locked display shows.
            Reparent(characterSelection.UnlockedDisplay, characterSelection.UnlockLabel);
            // An empty slot's label is part of what the slot shows while empty.
            SaveSlotDisplay slot = startMenu.SaveSlotScreen.SlotPrefab;
            Reparent(slot.EmptyDisplay, slot.EmptyLabel);
            // The compendium's category tabs and sticker page carry its geometry (see BuildCompendium).
            BuildCompendium(startMenu.CompendiumScreen);
            BindSkipAndClose(menu);
            SizeItemLists(menu.transform);
            // The start scene holds the analytics starter beside the menu: it starts the cloud services once.
            new GameObject("Analytics").AddComponent<Analytics.AnalyticsEnabler>();
        }

        public static void BuildMainScene()
        {
            BuildRuntime();
            Game game = Create<Game>("Game");
            HideScreens(game.gameObject);
            // The map's health bar shows no status effects: HealthBar checks for the lists.
            game.MapUI.HealthBar.Buffs = null;
            game.MapUI.HealthBar.Debuffs = null;
            // The collected items roll along the conveyor's path from the claw machine to combat.
            CollectedItemDisplay conveyor = game.ClawMachine.CollectedItemDisplay;
            foreach (float x in new[] { 4f, 0f, -4f })
            {
                GameObject point = new GameObject("RollPoint");
                point.transform.SetParent(conveyor.transform, false);
                point.transform.localPosition = new Vector3(x, 0, 0);
                conveyor.ItemRollPoints.Add(point.transform);
            }
            // The claw machine overview shows the item hovered or picked in its own item list's selection group.
            game.ClawMachineOverview.Group = game.ClawMachineOverview.Items.SelectionGroup;
            // The prefabs with geometry come from the content.
            game.PachinkoMachine.ItemPrefab = AssetLoader.Get<PachinkoItem>("PachinkoItemPrefab");
            game.PachinkoMachine.ClawPrefab = AssetLoader.Get<PachinkoClaw>("PachinkoClawPrefab");
            game.SlotMachine.RewardItemPrefab = AssetLoader.Get<PhysicalRewardItem>("RewardItemPrefab");
            game.TumblerMachine.ItemPrefab = AssetLoader.Get<PhysicalRewardItem>("RewardItemPrefab");
            game.FortuneTellerUI.RewardItemDisplay = AssetLoader.Get<PhysicalRewardItem>("RewardItemPrefab");
            // The fortune teller's looks come from the content (no fighter is the teller, so the stand-in shows for none), drawn at full size.
            FortuneTellerChoiceUI teller = game.FortuneTellerUI.ChoiceUI;
            teller.FiffyNPC = AssetLoader.Get<Gameplay.NPCs.NPCSetting>("FortuneTeller");
            teller.StandinNPC = AssetLoader.Get<Gameplay.NPCs.NPCSetting>("Croupier");
            teller.FiffyScale = teller.StandinScale = 1;
            // The token choice and the room are navigation layers: the teller is drawn while the choice is the current one.
            MakeLayer(teller);
            MakeLayer(game.FortuneTellerUI);
            // The room reads the card picked in its card list's selection group.
            game.FortuneTellerUI.SelectionGroup = game.FortuneTellerUI.FortuneCardList.SelectionGroup;
            // The secret door shows the three door items it asks for, a slot each.
            game.SecretBossDoorUI.ItemDisplays = Slots<ItemDisplay>(game.SecretBossDoorUI.gameObject, "DoorItem", 3);
            // The popup window's three tab slots: reward, deck, stats.
            AddTabSlots(game.PopupWindow, 3);
            // A buy button's label is an abstract Graphic, which no placeholder fills: it is the button's text.
            foreach (BuyButton buy in game.GetComponentsInChildren<BuyButton>(true).Append(game.RewardSelectionTabPrefab.RerollButton))
            {
                buy.ButtonLabel = Child<TMPro.TextMeshProUGUI>(buy.gameObject, "ButtonLabel");
            }
            BuildCompendium(game.PauseScreen.Compendium);
            // What the code shows and hides as one: the on-screen claw and map buttons (with the map's screen), the shop previews.
            ClawMachine claw = game.ClawMachine;
            Reparent(claw.ClawMachineButtonParent, claw.LeftButton, claw.RightButton, claw.DropButton);
            Reparent(game.Map.MapButtonsParent, game.Map.UpButton, game.Map.DownButton, game.Map.RightButton, game.Map.LeftButton);
            Reparent(game.MapUI.transform, game.Map.MapButtonsParent);
            Reparent(game.UpgradeUI.PreviewParent, game.UpgradeUI.BeforeItem, game.UpgradeUI.AfterItem);
            Reparent(game.RecycleUI.PreviewParent, game.RecycleUI.SelectedItemDisplay);
            Reparent(game.AlchemistUI.TransmutePreviewParent, game.AlchemistUI.BeforeItem, game.AlchemistUI.AfterItem, game.AlchemistUI.TransmuteButton);
            // The buttons whose input action is named for them.
            Bind(RewiredConsts.Action.OpenPauseMenu, game.ExitButton);
            Bind(RewiredConsts.Action.OpenBackpack, game.BackpackButton);
            Bind(RewiredConsts.Action.OpenItemOverview, game.ClawMachineOverviewButton);
            Bind(RewiredConsts.Action.SkipTurn, claw.SkipTurnButton);
            Bind(RewiredConsts.Action.SkipButton, game.RewardSelectionTabPrefab.SkipButton);
            Bind(RewiredConsts.Action.RerollButton, game.RewardSelectionTabPrefab.RerollButton.Button);
            Bind(RewiredConsts.Action.TakeItemsButton, game.RewardSelectionTabPrefab.TakeButton);
            BindSkipAndClose(game.gameObject);
            SizeItemLists(game, game.DeckTabPrefab, game.RewardSelectionTabPrefab, game.StatsTabPrefab);
        }

        /// <summary>
        /// The Runtime of each scene (the first one persists and takes the later ones' references),
        /// and the scene's EventSystem.
        /// </summary>
        private static void BuildRuntime()
        {
            Runtime runtime = Create<Runtime>("Runtime");
            runtime.ActiveConfiguration = AssetLoader.Get<GameConfiguration>("GameConfiguration");
            HideScreens(runtime.gameObject);
            // The scene holds these beside the Runtime: a later scene's Runtime hands them to the first and destroys itself.
            foreach (Component shared in new Component[] { runtime.MouseToolTip, runtime.ConfirmationPopup, runtime.InputPopup, runtime.ItemDetails, runtime.NotificationScreen, runtime.Camera })
            {
                shared.transform.SetParent(null);
            }
            // A notification's label and icon show with its panel.
            Reparent(runtime.NotificationScreen.Panel.transform, runtime.NotificationScreen.Label, runtime.NotificationScreen.Icon);
            GameObject events = new GameObject("EventSystem");
            events.AddComponent<EventSystem>();
            events.AddComponent<RewiredStandaloneInputModule>();
        }

        /// <summary>
        /// The compendium's category tabs (the screen reads their height and category) and its sticker
        /// page's size, in which the stickers are laid out.
        /// </summary>
        private static void BuildCompendium(CompendiumScreen compendium)
        {
            foreach (ECompendiumCategory category in Enum.GetValues(typeof(ECompendiumCategory)))
            {
                CompendiumCategoryButton tab = Child<CompendiumCategoryButton>(compendium.CategoryButtonParent.gameObject, category + "Tab");
                tab.Category = category;
                tab.Button = Child<ExposedButton>(tab.gameObject, "Button");
                Placeholders.Fill(tab.Button.gameObject);
                compendium.AllButtons.Add(tab);
            }
            compendium.StickerList.ItemParent.sizeDelta = new Vector2(1600, 900);
            // The enemy's shiny image shows only with its parent.
            Reparent(compendium.EnemyDisplay.ShinyImageParent, compendium.EnemyDisplay.ShinyImage);
        }

        /// <summary>The intro's skip and the popups' close buttons are clicked by the actions named for them.</summary>
        private static void BindSkipAndClose(GameObject root)
        {
            Bind(RewiredConsts.Action.UISkipIntro, root.GetComponentsInChildren<IntroVideoPlayer>(true).Select(v => v.SkipButton).ToArray());
            Bind(RewiredConsts.Action.UIClosePopup, root.GetComponentsInChildren<TabbedPopupWindow>(true).Select(p => p.CloseButton)
                .Concat(root.GetComponentsInChildren<ItemSelectionPopup>(true).Select(p => p.CloseButton)).ToArray());
        }

        /// <summary>Every item list of the scene, its prefab templates' included, pages ten tiles in rows of five.</summary>
        private static void SizeItemLists(params Component[] roots)
        {
            foreach (ItemDeckDisplay list in roots.SelectMany(r => r.GetComponentsInChildren<ItemDeckDisplay>(true)))
            {
                list.ItemsPerPage = 10;
                list.ItemsPerRow = 5;
            }
        }

        private static void Bind(int action, params ExposedButton[] buttons)
        {
            foreach (ExposedButton button in buttons)
            {
                button.InputAction = action;
            }
        }

        /// <summary>
        /// Popups and screens that the scene holds inactive until the code shows them.
        /// </summary>
        private static void Hide(params Component[] components)
        {
            foreach (Component component in components)
            {
                component.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Screens and popups (the components shown by IsShown() or ShowAndWait(), and the video
        /// player) start hidden, as the scenes hold them until the code shows them; the tooltip fades
        /// instead.
        /// </summary>
        private static void HideScreens(GameObject root)
        {
            Hide(root.GetComponentsInChildren<MonoBehaviour>(true)
                .Where(c => c.gameObject != root && !(c is ToolTip) && (c is IntroVideoPlayer
                    || c.GetType().GetMethod("IsShown", Type.EmptyTypes) != null
                    || c.GetType().GetMethod("ShowAndWait", Type.EmptyTypes) != null))
                .ToArray());
        }

        private static void Reparent(Transform parent, params Component[] children)
        {
            foreach (Component child in children)
            {
                child.transform.SetParent(parent, false);
            }
        }

        /// <summary>A popup's tab slots: a button with its icon and background each.</summary>
        private static void AddTabSlots(TabbedPopupWindow popup, int count)
        {
            for (int i = 1; i <= count; i++)
            {
                ExposedButton tab = Child<ExposedButton>(popup.gameObject, "Tab" + i);
                Placeholders.Fill(tab.gameObject);
                popup.Tabs.Add(new TabSettings { TabButton = tab, ButtonSprite = Child<Image>(tab.gameObject, "Icon"), ButtonBackground = Child<Image>(tab.gameObject, "Background").gameObject });
            }
        }

        /// <summary>The panel is a navigation layer holding its buttons (in place of a blank layer each).</summary>
        private static NavigationLayer MakeLayer(Component panel)
        {
            NavigationLayer layer = panel.gameObject.AddComponent<NavigationLayer>();
            foreach (ExposedButton button in panel.GetComponentsInChildren<ExposedButton>(true).Where(b => b.Layer != null && b.Layer.transform.parent == b.transform))
            {
                UnityEngine.Object.Destroy(button.Layer.gameObject);
                button.Layer = layer;
            }
            return layer;
        }

        /// <summary>Filled children name1..nameN, the slots a display lays out.</summary>
        private static T[] Slots<T>(GameObject parent, string name, int count) where T : Component
        {
            T[] slots = Enumerable.Range(1, count).Select(i => Child<T>(parent, name + i)).ToArray();
            Array.ForEach(slots, s => Placeholders.Fill(s.gameObject));
            return slots;
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        private static T Create<T>(string name) where T : Component
        {
            GameObject go = new GameObject(name);
            T component = go.AddComponent<T>();
            Placeholders.Fill(go);
            return component;
        }
    }
}
