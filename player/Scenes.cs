// The engine player's part: builders of the two scenes the game loads by name, in place of the engine's scene files.
using System;
using System.Linq;
using Gameplay;
using Gameplay.Claws;
using Gameplay.Items;
using Platforms;
using Rewired.Integration.UnityUI;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;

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
            // An empty slot's label is part of what the slot shows while empty.
            SaveSlotDisplay slot = startMenu.SaveSlotScreen.SlotPrefab;
            Reparent(slot.EmptyDisplay, slot.EmptyLabel);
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
            // The prefabs with geometry come from the content.
            game.PachinkoMachine.ItemPrefab = AssetLoader.Get<PachinkoItem>("PachinkoItemPrefab");
            game.PachinkoMachine.ClawPrefab = AssetLoader.Get<PachinkoClaw>("PachinkoClawPrefab");
            game.SlotMachine.RewardItemPrefab = AssetLoader.Get<PhysicalRewardItem>("RewardItemPrefab");
            game.TumblerMachine.ItemPrefab = AssetLoader.Get<PhysicalRewardItem>("RewardItemPrefab");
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
            GameObject events = new GameObject("EventSystem");
            events.AddComponent<EventSystem>();
            events.AddComponent<RewiredStandaloneInputModule>();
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
