/*
 * Keeps one object alive across scenes that owns process-wide state: the active configuration,
 * platform handler, settings, saved progress and current control scheme, exposed as static fields
 * for other code. Awake maps Application.platform to a platform, builds the matching handler,
 * creates and initialises progress and settings, then starts a coroutine that re-checks unlock
 * rules a little each frame. Update applies sound settings on the first frame, drives achievements
 * and the handler, and sets cursor and mouse UI input from the control scheme that
 * UpdateControlScheme derives from Rewired's last active controller. On quit, progress is saved
 * and achievements and the handler are released.
 */
using System;
using System.Collections;
using System.Linq;
using Gameplay;
using Gameplay.Items.Settings;
using Platforms.Handler;
using Rewired.Integration.UnityUI;
using UI;
using UI.Colors;
using UI.TabbedPopup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Platforms
{
    public class Runtime : MonoBehaviour
    {
        public Audio.MusicPlayer MusicPlayer;
        /// <summary>
        /// When a later Runtime awakes, it copies these UI references and Camera onto the surviving
        /// Instance, so they point at objects in the newest scene.
        /// </summary>
        public ToolTip MouseToolTip;
        public ConfirmationPopup ConfirmationPopup;
        public InputPopup InputPopup;
        public ItemDetailPopup ItemDetails;
        public NotificationScreen NotificationScreen;
        public Camera Camera;

        /// <summary>
        /// FormerlySerializedAs lets data stored under the old field name still load into this
        /// field. Awake copies it into the static Configuration.
        /// </summary>
        [FormerlySerializedAs("_activeConfiguration")] [SerializeField] 
        internal GameConfiguration ActiveConfiguration;
        
        /// <summary>
        /// These statics are set in the first instance's Awake, so they hold null or default values
        /// until it has run.
        /// </summary>
        public static EPlatform CurrentPlatform;
        public static Settings.PlatformSettings Settings;
        public static Persistency.PersistentProgress Progress;
        /// <summary>
        /// Reads through Progress, so it needs Awake to have created Progress first.
        /// </summary>
        public static Persistency.PersistentGameData ProgressData => Progress.ProgressData;
        public static GameConfiguration Configuration;
        public static PlatformHandler PlatformHandler;
        public static SaveSettings ActiveSaveSettings;
        public static EControlScheme CurrentControlScheme;

        public static Runtime Instance;

        /// <summary>
        /// Needs both PlatformHandler and ActiveSaveSettings to be set, because it deletes the
        /// handler's save at ActiveSaveSettings.SaveSlot.
        /// </summary>
        public static void DeleteCurrentSave()
        {
            PlatformHandler.DeleteSave(ActiveSaveSettings.SaveSlot);
        }

        /// <summary>
        /// Endless coroutine that spreads unlock checks over frames. It yields after each runtime
        /// unlock rule, then runs the compendium checks and yields once more, so with N rules one
        /// full pass takes N+1 frames.
        /// </summary>
        private IEnumerator UpdateUnlockStatus()
        {
            while (true)
            {
                foreach (ItemUnlockSetting itemUnlockSetting in Configuration.ItemUnlockSettings.RuntimeUnlocks)
                {
                    if (itemUnlockSetting.Item.IsLocked)
                    {
                        // The condition gets the running game's data, or null when there is no
                        // Game instance, so conditions have to accept null.
                        if (itemUnlockSetting.Condition.Check(Game.Instance!=null?Game.Instance.Data:null))
                        {
                            Progress.ProgressData.UnlockItem(itemUnlockSetting.Item);
                            
                            // The lock state is read again after UnlockItem, and FreshlyUnlocked
                            // is set only if the item is now unlocked.
                            if (!itemUnlockSetting.Item.IsLocked)
                            {
                                itemUnlockSetting.FreshlyUnlocked = true;
                            }
                        }
                    }
                    // Yields even for rules whose item was already unlocked, so each rule costs
                    // one frame.
                    yield return true;
                }

                // Every droppable Item needs at least one encounter, and the first one with none
                // ends the scan. If there are no such items, the flag stays true.
                bool codexComplete = true;
                foreach (PickupItemSetting item in Configuration.Items.Where(i => i.Type == EPickupItemType.Item && i.CanDrop()))
                {
                    if (Progress.ProgressData.GetEncounters(item) <= 0)
                    {
                        codexComplete = false;
                        break;
                    }
                }

                // There is no lock check here, so UnlockItem is called again on every pass once
                // the skin is earned.
                if (codexComplete)
                {
                    Progress.ProgressData.UnlockItem(Configuration.KangarooSkin);
                }
                
                
                bool codexCompletePerks = true;
                foreach (PickupItemSetting item in Configuration.Items.Where(i => i.Type == EPickupItemType.Perk && i.CanDrop()))
                {
                    if (Progress.ProgressData.GetEncounters(item) <= 0)
                    {
                        codexCompletePerks = false;
                        break;
                    }
                }

                if (codexCompletePerks)
                {
                    Progress.ProgressData.UnlockItem(Configuration.BlueBlazeSkin);
                }
                
                // One scan feeds two unlocks. An enemy never met clears both flags and stops the
                // scan; a met enemy with a shiny skin that isn't unlocked clears only the shiny
                // flag. Example: A (met, shiny unlocked) and B (met, no shiny skin) unlock both
                // skins.
                bool codexCompleteEnemies = true;
                bool codexCompleteShinies = true;
                foreach (var enemy in Configuration.Enemies.Where(e => e.ShowInCompendium))
                {
                    if (Progress.ProgressData.GetEncounters(enemy) <= 0)
                    {
                        codexCompleteShinies = false;
                        codexCompleteEnemies = false;
                        break;
                    }

                    if (enemy.HasShinySkin)
                    {
                        if (!Progress.ProgressData.IsShinyUnlocked(enemy))
                        {
                            codexCompleteShinies = false;
                        }
                    }
                }
                
                if (codexCompleteEnemies)
                {
                    Progress.ProgressData.UnlockItem(Configuration.GalaxyBunSkin);
                }

                if (codexCompleteShinies)
                {
                    Progress.ProgressData.UnlockItem(Configuration.ShinyStarletSkin);
                }
                
                yield return true;
            }
        }

        /// <summary>
        /// GamepadOnly forces Gamepad. Otherwise the scheme follows the last active controller, but
        /// it changes only on a button event: a joystick press switches to Gamepad, and a keyboard
        /// or mouse release switches to Keyboard or Mouse. With no active controller the scheme
        /// stays as it is.
        /// </summary>
        private void UpdateControlScheme()
        {
            if (Settings.ActiveSettings.GamepadOnly)
            {
                CurrentControlScheme = EControlScheme.Gamepad;
                return;
            }
            
            Rewired.Controller controller = Rewired.ReInput.controllers.GetLastActiveController();
            if (controller == null) return;

            if (controller.type == Rewired.ControllerType.Joystick)
            {
                if (CurrentControlScheme != EControlScheme.Gamepad && controller.GetAnyButtonDown())
                {
                    CurrentControlScheme = EControlScheme.Gamepad;
                    return;
                }
            }
            else if (controller.type == Rewired.ControllerType.Keyboard)
            {
                if (CurrentControlScheme != EControlScheme.Keyboard && controller.GetAnyButtonUp())
                {
                    CurrentControlScheme = EControlScheme.Keyboard;
                    return;
                }
            }
            else if (controller.type == Rewired.ControllerType.Mouse)
            {
                if (CurrentControlScheme != EControlScheme.Mouse && controller.GetAnyButtonUp())
                {
                    CurrentControlScheme = EControlScheme.Mouse;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the sprite for the first binding of an action, or null in these cases: Rewired
        /// isn't ready, the scheme is Gamepad with no last active controller, player 0 is missing,
        /// or there is no binding. For Gamepad it uses the last controller if that is a joystick,
        /// else joystick 0. For Keyboard and Mouse it uses the keyboard with the player map.
        /// GetGlyph then picks the sprite from the device's hardware GUID, element id and axis
        /// range.
        /// </summary>
        public Sprite GetButtonGlyph(int action, bool alwaysShowGlyph = false)
        {
            if (Rewired.ReInput.controllers == null) return null;

            Rewired.Controller c = Rewired.ReInput.controllers.GetLastActiveController();
            bool usePlayerMap = false;

            if (c != null && CurrentControlScheme == EControlScheme.Gamepad)
            { 
                //use the joystick
                if (c.type != Rewired.ControllerType.Joystick)
                {
                    c = Rewired.ReInput.controllers.GetJoystick(0); //default to the first joystick if another controller type is being used
                } 
            }
            else if (CurrentControlScheme == EControlScheme.Keyboard || CurrentControlScheme == EControlScheme.Mouse)
            {
                //use the keyboard      
                c = Rewired.ReInput.controllers.Keyboard;
                usePlayerMap = true; //use the player map which includes bindings for both the keyboard and mouse.
            }
            else
            {
                return null;
            }
            
            Rewired.Player player = Rewired.ReInput.players.GetPlayer(0);
            if (player == null) return null;

            Rewired.ActionElementMap aem = player.controllers.maps.GetFirstElementMapWithAction(c, action, true);
            if (aem == null) return null;

            return Runtime.Configuration.GetGlyph(usePlayerMap, alwaysShowGlyph, c.hardwareTypeGuid.ToString(), aem.elementIdentifierId, aem.axisRange);
        }
        
        public void Awake()
        {
            // The existing Instance is kept, and this duplicate hands over its UI references and
            // destroys its own GameObject.
            if (Runtime.Instance != null)
            {
                Instance.MouseToolTip = MouseToolTip;
                Instance.Camera = Camera;
                Instance.ItemDetails = ItemDetails;
                Instance.ConfirmationPopup = ConfirmationPopup;
                Instance.InputPopup = InputPopup;
                Instance.NotificationScreen = NotificationScreen;

                Destroy(gameObject);
                
                return;
            }
            
            Instance = this;
            
            DontDestroyOnLoad(gameObject);

            Configuration = ActiveConfiguration;
            Configuration.PreLoadInit();

            // CurrentPlatform has to be set before DecidePlatformHandler, which switches on it.
            CurrentPlatform = DecideCurrentPlatform();
            
            
            PlatformHandler = DecidePlatformHandler();
            
            PlatformHandler.Init();

            Settings = new Settings.PlatformSettings();
            Progress = new Persistency.PersistentProgress();
            
            Progress.Init();
            Settings.Init();
            
            Achievements.AchievementSystem.Init();
            
            News.NewsSystem.Init("https://directus.news.example/");
            
            StartCoroutine(UpdateUnlockStatus());
            _firstFrame = true;
        }

        /// <summary>
        /// Set at the end of Awake so the first Update applies sound settings once.
        /// </summary>
        private bool _firstFrame;
        public void Update()
        {
            if (_firstFrame)
            {
                Settings.ApplySoundSettings(); //apply sound settings at start to make sure they are there        
                _firstFrame = false;   
            }   
            
            Achievements.AchievementSystem.UpdateAchievements();
            
            // A handler exception is logged so the cursor and input-module updates below still run
            // this frame.
            if (PlatformHandler != null)
            {
                try
                {
                    PlatformHandler.Update();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            
            // With a gamepad, the cursor is hidden, the mouse tooltip closed and the Rewired UI
            // module stops taking mouse input. Any other scheme shows the cursor and allows mouse
            // input.
            bool isGamepadActive = CurrentControlScheme == EControlScheme.Gamepad;
            
            if (!isGamepadActive)
            {
                Cursor.visible = true;
            }
            else
            {
                Cursor.visible = false;
                MouseToolTip.Hide();
            }

            if (EventSystem.current != null)
            {
                RewiredStandaloneInputModule ie = EventSystem.current.currentInputModule as RewiredStandaloneInputModule;
                if (ie != null)
                {
                    ie.allowMouseInput = !isGamepadActive;
                }
            }
            
            // The scheme is updated after it is applied, so a change found here affects cursor and
            // UI on the next frame.
            UpdateControlScheme();
        }
        
        /// <summary>
        /// Editor and player builds of the same desktop OS map to one value. Every other runtime
        /// platform is Unknown.
        /// </summary>
        private static EPlatform DecideCurrentPlatform()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return EPlatform.Android;
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return EPlatform.Mac;
                case RuntimePlatform.LinuxEditor:
                case RuntimePlatform.LinuxPlayer:
                    return EPlatform.Linux;
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return EPlatform.Windows;
                default:
                    return EPlatform.Unknown;
            }
        }

        /// <summary>
        /// Each branch returns a new handler, so PlatformHandler is never null after Awake.
        /// </summary>
        private static PlatformHandler DecidePlatformHandler()
        {
            switch (CurrentPlatform)
            {
                case EPlatform.Windows:
                case EPlatform.Mac:
                case EPlatform.Linux:
                    return new SteamHandler();
                case EPlatform.Android:
                    return new AndroidHandler();
                default:
                    return new EmptyHandler();
            }
        }

        /// <summary>
        /// All three steps share one try, so an exception is logged and the steps after it are
        /// skipped.
        /// </summary>
        public void OnApplicationQuit()
        {
            try
            {
                Progress.SaveProgress();
            
                Achievements.AchievementSystem.Release();
                
                PlatformHandler.Release();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    /// <summary>
    /// Choices for one save: slot, mode, difficulty, starting deck, fighter, skin and extra item
    /// lists. DeleteCurrentSave reads SaveSlot from the instance in Runtime.ActiveSaveSettings.
    /// </summary>
    public class SaveSettings
    {
        public int SaveSlot;
        public Gameplay.Difficulty.EGameMode Mode;
        public int DifficultyLevel;
        public StartConfiguration Deck;
        public Gameplay.Fighters.Settings.FighterSetting Fighter;
        public Gameplay.Fighters.Settings.SkinSetting Skin;

        public System.Collections.Generic.List<PickupItemSetting> LuckyPaws;
        public System.Collections.Generic.List<PickupItemSetting> ExtraPerks;
    }
}
