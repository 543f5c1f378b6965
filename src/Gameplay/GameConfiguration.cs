/*
 * A Unity ScriptableObject asset that holds game-wide settings: debug toggles, physics layers,
 * registries of every content type, shop costs, icon sprites, audio, fonts, colours and videos. It
 * derives from Odin's SerializedScriptableObject, so members Unity cannot serialize on its own,
 * such as the MapIcons dictionary, are still saved with the asset. PreLoadInit walks the registry
 * arrays and stamps each element with its array position through SetIDs. GetGlyph picks a glyph
 * set for the current input device and asks it for a sprite. ShowScaling is a diagnostic that
 * prints the scale multiplier for floors 0 to 99.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Abilities.StatusEffects;
using Gameplay.Boxes.Settings;
using Gameplay.Claws.Settings;
using Gameplay.Currencies;
using Gameplay.Difficulty;
using Gameplay.Enemies.Settings;
using Gameplay.Fighters.Settings;
using Gameplay.Items.Settings;
using Gameplay.Liquid.Settings;
using Gameplay.Pets.Settings;
using Gameplay.Rooms;
using Gameplay.Rooms.Settings;
using Gameplay.Stats;
using Platforms;
using Platforms.Achievements;
using Platforms.Audio;
using Platforms.InputGlyphs;
using Platforms.Settings;
using Rewired;
using Sirenix.OdinInspector;
using TMPro;
using UI.Colors;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;
using UnityEngine.Video;
using Color = UnityEngine.Color;

namespace Gameplay
{
    public class GameConfiguration : SerializedScriptableObject
    {
        public bool ShowDebugSprites;
        public RoomSetting TestRoom;
        public bool AllItems;
        public bool SkipRooms;

      
        public LayerMask ItemsLayerMask;
        public int ClawCollisionLayer;
        public int ClawNoCollisionLayer;

        public int DungeonLayer;
        public LiquidSetting DefaultLiquid;
        public PhysicsMaterial2D DefaultPhysicsMaterial;

        public Material ItemSpriteMaterial;
        
        public Material EnemyMaterial;
        public StatusEffectSetting ShinyEnemyEffect;
        public StatusEffectSetting SoakedEffect;

        public List<AnimationOverride> DefaultEnemyAnimations;

        /// <summary>
        /// Registry arrays are hidden from the default inspector. Each element's Index is its
        /// position here once PreLoadInit has run, so reordering an array changes the indices of
        /// its elements.
        /// </summary>
        [HideInInspector] public ClawSetting[] Claws;
        [HideInInspector] public PickupItemSetting[] Items;
        [HideInInspector] public RoomSetting[] Rooms;
        [HideInInspector] public MapSetting[] Maps;
        [HideInInspector] public EnemySetting[] Enemies;
        [HideInInspector] public PetSetting[] Pets;
        [HideInInspector] public FighterSetting[] Fighters;
        [HideInInspector] public StartConfiguration[] Decks;
        [HideInInspector] public SkinSetting[] Skins;
        [HideInInspector] public MapTileset[] TileSets;
        [HideInInspector] public StatusEffectSetting[] StatusEffects;
        [HideInInspector] public LiquidSetting[] Liquids;
        [HideInInspector] public StatSetting[] Stats;
        [HideInInspector] public ItemEffectSetting[] ItemEffects;
        [HideInInspector] public ItemMaterialSetting[] ItemMaterials;
        [HideInInspector] public CurrencySetting[] Currencies;
        [HideInInspector] public GlyphSet[] GlyphSets;
        /// <summary>
        /// A plain Dictionary only persists because the base class uses Odin serialization.
        /// </summary>
        [HideInInspector] public Dictionary<EMapTileType, Sprite> MapIcons;
        [HideInInspector] public DifficultyModifierSetting[] DifficultyLevels;
        [HideInInspector] public List<Sprite> DifficultyLevelSprites;
        
        public float RerollCost;
        public float PerkRerollCost;
        public float UpgradeCost;
        public float TransmutationCost;
        public float PachinkoCost;
        public float SlotMachineCost;
        public float LuckyWheelCost;
        public double PachinkoRerollCost;
        public float RecycleCost;

        public CurrencySetting MainCurrency;
        public int EndFloor;

        public ItemUnlockSettings ItemUnlockSettings;
        public AchievementsConfig AchievementSetting;

        public float TransitionDelay;
        public float CombatDelay;
        /// <summary>
        /// The highest valid index into DifficultyLevels. For example, five levels give 4, and an
        /// empty array gives -1.
        /// </summary>
        public int MaxDifficultyLevel => DifficultyLevels.Length - 1;

        /// <summary>
        /// These read-only wrappers return the serialized delay fields unchanged.
        /// </summary>
        public float GetCombatDelay => CombatDelay;
        public float GetTransitionDelay => TransitionDelay;

        public Sprite EtherealSprite;
        public Sprite LuckySprite;
        public Sprite StackableSprite;
        public Sprite UpgradeableSprite;
        public Sprite TransmutedSprite;
        public Sprite CooldownSprite;
        public Sprite AttackIntentSprite;
        public Sprite BuffIntentSprite;
        public Sprite DebuffIntentSprite;
        public Sprite ChangeItemsIntentSprite;
        public Sprite AddItemsIntentSprite;
        public Sprite HealIntentSprite;
        public Sprite BlockIntentSprite;
        public Sprite SummonIntentSprite;

        public FighterSetting EditorStartFighter;

        public PickupItemSetting FluffSetting;
        public PickupItemSetting Spike;
        public PickupItemSetting HealingPotion;
        public PickupItemSetting MysteryChest;
        public PickupItemSetting RareMysteryChest;
        public PickupItemSetting MysteryPerk;

        public PickupItemSetting Coin;
        public PickupItemSetting NoTokenPerk;

        public ItemEffectSetting ShrinkEffect;
        public ItemEffectSetting HauntedEffect;

        public PickupItemSetting DefaultDailyChallengePerk;

        public RoomSetting GrannyBossfightRoom;

        public SkinSetting ReaperSkin;
        public SkinSetting KangarooSkin;
        public SkinSetting GalaxyBunSkin;
        public SkinSetting ShinyStarletSkin;
        public SkinSetting BlueBlazeSkin;
 
        public List<DefaultSettings> DefaultSettings;
 
        public ClawMachineBoxSetting ClawMachineBox;
        public PachinkoBoxSetting PachinkoBox;
        public SlotMachineBoxSetting SlotMachineBox;
        public LuckyWheelBoxSetting LuckyWheelBox;
        public TumblerBoxSetting TumblerBox;

        public AudioSource SoundEffectPrefab;
        public AudioSource MusicPrefab;
        public float MusicCrossFadeTime;

        public AudioMixer MainMixer;

        public Platforms.Audio.AudioSettings AudioSettings;
 
        
        public FontOrder RegularFontOrder;
        public FontOrder BoldFontOrder;
        
        public ColorPalette UIColors;
        public List<VideoSetting> Videos;

        #region Bubble Palette

        public Color NormalTextColor;
        public Color RareTextColor;
        public Color EpicTextColor;
        public Color LuckyTextColor;

        public Color NormalBubbleColor;
        public Color RareBubbleColor;
        public Color EpicBubbleColor;
        public Color NormalBackgroundColor;
        public Color RareBackgroundColor;
        public Color EpicBackgroundColor;

        #endregion
        
        public Sprite ItemBackground;
        public Sprite PerkBackground;
        public Sprite LuckyPawBackground;
        public Sprite FortuneCardBackground;
        
        /// <summary>
        /// Logs one line per floor for floors 0 through 99. Runtime.Configuration is set to this
        /// asset before every call to Game.GetScaleMultiplier, which makes this asset the active
        /// configuration as a side effect.
        /// </summary>
        public void ShowScaling()
        {
            for (int i = 0; i < 100; i++)
            {
                Runtime.Configuration = this;
                float multiplier = Game.GetScaleMultiplier(i);
                Debug.Log($"Floor {i}: {multiplier}");
            }
        }

        public Sprite GetGlyph(bool keyboard, bool alwaysShowGlyph, string joystickGuid, int elementIdentifierId,
            AxisRange axisRange)
        {      
            // Keyboard glyphs are hidden when the player has turned keyboard hotkeys Off, unless
            // the caller forces them. Controller glyphs never take this early exit.
            if (!alwaysShowGlyph && keyboard && Runtime.Settings.ActiveSettings.ShowKeyboardHotkeys == OnOff.Off)
            {
                return null;
            }

            // && binds tighter than ||, so a set matches if it is a keyboard set and the request
            // is for keyboard, or if it is a controller set whose ControllerGUIDs list contains
            // joystickGuid. The first matching set in array order wins.
            GlyphSet set = GlyphSets.FirstOrDefault(g => keyboard && g.IsKeyboard || !g.IsKeyboard && g.ControllerGUIDs.Contains(joystickGuid));
            if (set == null)
            {
                // Fallback for a controller whose GUID no set lists: the first non-keyboard set
                // flagged IsDefault, or again the first keyboard set for a keyboard request.
                set = GlyphSets.FirstOrDefault(g => keyboard && g.IsKeyboard || !g.IsKeyboard && g.IsDefault);
            }

            if (set != null)
            {
                // The chosen set resolves the element id and axis range to a sprite. The null
                // checks above do not cover what it returns.
                return set.GetGlyph(elementIdentifierId, axisRange);
            }

            // With no usable set, the unresolved element id is logged and the caller receives
            // null, the same result as the hidden-hotkey case.
            Debug.Log(elementIdentifierId);
            return null;
        }

        /// <summary>
        /// Writes each element's array position into its Index, counting from 0. For example, the
        /// third claw in Claws gets Index 2.
        /// </summary>
        public static void SetIDs(ScriptableObjectGUID[] assets)
        {
            for (ushort i = 0; i < assets.Length; i++)
            {
                assets[i].Index = i;
            }
        }

        /// <summary>
        /// Numbers the 18 registry arrays independently, so indices are unique only within one
        /// type, and a claw and an item can both hold Index 0. MapIcons and DifficultyLevelSprites
        /// are not numbered.
        /// </summary>
        public void PreLoadInit()
        {
            SetIDs(Claws);
            SetIDs(Items);
            SetIDs(Rooms);
            SetIDs(Enemies);
            SetIDs(Fighters);
            SetIDs(StatusEffects);
            SetIDs(Maps);
            SetIDs(TileSets);
            SetIDs(Liquids);
            SetIDs(Stats);
            SetIDs(ItemEffects);
            SetIDs(Currencies);
            SetIDs(ItemMaterials);
            SetIDs(Pets);
            SetIDs(GlyphSets);
            SetIDs(Skins);
            SetIDs(DifficultyLevels);
            SetIDs(Decks);
        }

        /// <summary>
        /// This initializer is only the default for a newly created asset. The value saved in the
        /// asset overrides it.
        /// </summary>
        public float ScalingMultiplier = .0002f;
    }
    
    /// <summary>
    /// Font asset lists for TextMeshPro: a main font plus a separate list for default text and for
    /// Japanese, Simplified Chinese and Korean. Nothing in this class chooses between them.
    /// </summary>
    [Serializable]
    public class FontOrder
    {
        public TMP_FontAsset MainFont;

        public List<TMP_FontAsset> DefaultFontOrder;
        public List<TMP_FontAsset> JapaneseFontOrder;
        public List<TMP_FontAsset> ChineseSimplifiedFontOrder;
        public List<TMP_FontAsset> KoreanFontOrder;
        
    }

    /// <summary>
    /// Pairs an EVideoType key with the clip to play for it. Videos holds these pairs as a list, so
    /// nothing here stops two entries from sharing a type.
    /// </summary>
    [Serializable]
    public class VideoSetting
    {
        public EVideoType Type;
        public VideoClip Clip;
    }
}
