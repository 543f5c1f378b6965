using System;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Claws.Settings;
using Gameplay.Enemies;
using Gameplay.Enemies.Settings;
using Gameplay.Fighters.Settings;
using Gameplay.Items.Settings;
using Gameplay.Liquid.Settings;
using Gameplay.NPCs;
using Platforms.Achievements;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;
using Random = System.Random;

namespace Gameplay.Rooms.Settings
{
    /// <summary>
    /// Setting for a single map tile. Similar behaviour like a prefab for <see cref="Room"/>
    /// </summary>
    public class RoomSetting : ScriptableObjectGUID {
        /// <summary>
        /// Type of the room aka. what should a player be able to do in this room 
        /// </summary>
        [FormerlySerializedAs("MapTile")]
        public EMapTileType RoomType;

        public EGamblingMachineType GamblingMachineType;
        
        public List<SlotMachineSymbolSetting> SlotMachineSettings;
        
        [FormerlySerializedAs("LuckyWheelSettigs")]
        public List<LuckyWheelSliceSetting> LuckyWheelSettings;
        
        /// <summary>
        /// How often can this room be created compared to others. Probabilities don't stack for identical rooms
        /// </summary>
        [Range(0, 100)]
        public float Probability;
        
        /// <summary>
        /// Option to define when this Room can appear based on the location on the map. Useful for Shop/Boss rooms
        /// </summary>
        public FloorSpawnSetting FloorSpawnSetting;
        
        /// <summary>
        /// Only spawn if current character is locked. Useful for our dogs
        /// </summary>
        public bool OnlySpawnIfCharacterIsLocked;
        public FighterSetting Character;

        /// <summary>
        /// Amount of possible fights in this room
        /// </summary>
        public List<EnemySpawnSetting> EnemySpawnSettings;
        
        /// <summary>
        /// Rewards in a clawMachine final step room
        /// </summary>
        [FormerlySerializedAs("RewardItems")]
        [FormerlySerializedAs("HealingItems")]
        public List<StartItem> ClawMachineItems;
        
        /// <summary>
        /// Spawn keys for hare shop in the last room of a clawMachine
        /// </summary>
        public bool SpawnHareLeQuinnKeys;
        
        /// <summary>
        /// Spawn keys for secret doors as rewards
        /// </summary>
        public bool SpawnSecretDoorItems;

        /// <summary>
        /// If this boss has the line "please assist me" as a dialog option it is tagged as Granny Fight.
        /// </summary>
        public bool IsGrannyFight;
        
        /// <summary>
        /// Liquid that spawns during healing ONLY
        /// </summary>
        public LiquidSetting DefaultLiquid;
        
        /// <summary>
        /// Claws positions in clawMachine (RNG or FIXED). So we can force a claw at all positions
        /// </summary>
        public List<ClawSetting> ClawOrder;

        public NPCSetting NPC;
        public bool ReplaceNPCIfCharacterIsPlayed;
        public FighterSetting UnlockedCharacter;
        public NPCSetting ReplacementNPC;
        public Vector2 NPCOffset;
        public bool CustomNPCLayer;
        public int Layer;
        public int OrderInLayer;
        public Sprite NPCSpeechBubbleImage;
        
        public Utils.TranslationTerm Name = new TranslationTerm();
        public Utils.TranslationTerm Description = new TranslationTerm();

        /// <summary>
        /// Prefab of this setting with all required features like UI etc.
        /// </summary>
        public Room Prefab;

        internal bool IsClawMachineRoom
        {
            get => RoomType == EMapTileType.Healing ||
                   RoomType == EMapTileType.MysteryClawMachine;
        }

        public Room CreateRoom(Dungeon dungeon)
        {
            Room room = Instantiate(Prefab, dungeon.transform);
            room.Init(dungeon, this);
            return room;
        }

        /// <summary>
        /// Checks if RoomType is any kind of fight
        /// </summary>
        /// <returns></returns>
        public bool IsCombat()
        {
            return RoomType == EMapTileType.Fight ||
                   RoomType == EMapTileType.Bossfight ||
                   RoomType == EMapTileType.HardFight || 
                   RoomType == EMapTileType.GrannyFight;
        }

        /// <summary>
        /// Checks if this room is a boss fight
        /// </summary>
        /// <returns></returns>
        public bool IsBossFight()
        {
            return RoomType == EMapTileType.Bossfight || RoomType == EMapTileType.GrannyFight;
        }
        
        /// <summary>
        /// Checks whether this room may be placed, given the rooms already placed on the floor
        /// </summary>
        /// <param name="placedRooms">Rooms already placed</param>
        /// <returns></returns>
        public bool CanSpawn(List<RoomSetting> placedRooms) {
            // OnlyOncePerFloor compares by reference against rooms already placed. The character
            // lock check applies only when OnlySpawnIfCharacterIsLocked is set, and Character must
            // then be assigned.
            if(FloorSpawnSetting.OnlyOncePerFloor && placedRooms.Contains(this)) {
                return false;
            }
            
            return !OnlySpawnIfCharacterIsLocked || Character.IsLocked;
        }
        
        /// <summary>
        /// A room that has already been placed drops to weight 1. Otherwise the weight is
        /// Probability times 10, so Probability 35 gives 350, and an already placed room ranks far
        /// below unplaced ones.
        /// </summary>
        public float CalculateProbability(List<RoomSetting> placedRooms)
        {
            if(placedRooms.Contains(this)) {
                return 1;
            }
            
            return Probability * 10;
        }
    }
    
    [Serializable]
    public class LuckyWheelSliceSetting
    {
        public ELuckyWheelReward Reward;
        public ItemReward Item;
        public Sprite Symbol;
    }

    [Serializable]
    public class SlotMachineSymbolSetting
    {
        public ESlotMachineReward Reward;
        public ItemReward Item;
        public FighterSetting Character;
        public EAchievement UnlockAchievement;
        public Sprite Symbol;
        
        /// <summary>
        /// How likely it is that this sprite shows up. The smaller the number the higher the chance.
        /// Recommended to be over 100
        /// </summary>
        public float Probability;
    }

    [Serializable]
    public class FloorSpawnSetting
    {
        public bool DontSpawn;
        
        public bool SpecificFloor;
        public int Floor;
        
        public int MinFloor;
        
        public bool HasMaximumFloor;
        public int MaxFloor;
        
        public bool OnlyOncePerFloor;

        public bool SeasonalRoom;
        public bool EasterHoliday;

        public int StartMonth;
        public int StartDay;
        public int StartHourUTC;
        public int DurationInDays;

        /// <summary>
        /// DontSpawn overrides everything. A seasonal room is then limited to its date window. prio
        /// selects only rooms pinned to exactly this floor, while non-prio selects only unpinned
        /// rooms within MinFloor and the optional MaxFloor.
        /// </summary>
        public bool ShouldSpawn(int floor, bool prio)
        {
            if (DontSpawn)
            {
                return false;
            }

            if (SeasonalRoom)
            {
                DateTime now = DateTime.UtcNow;
                // The window start is built for the current UTC year, so a window that crosses New
                // Year is closed after the turn of the year. Invalid month or day values throw.
                // Easter starts two days before Easter sunday; the date and time start are ignored
                // in this case.
                DateTime startDate = EasterHoliday ? EasterSunday(now.Year).AddDays(-2) : new DateTime(now.Year, StartMonth, StartDay, StartHourUTC, 0, 0);

                TimeSpan diff = now - startDate;
                // The window covers from the start through DurationInDays days later, with both
                // ends inclusive in fractional days.
                if (diff.TotalDays > DurationInDays || diff.TotalDays < 0)
                {
                    return false;
                }
            }

            if (prio)
            {
                return SpecificFloor && Floor == floor;
            }
                return !SpecificFloor && MinFloor <= floor &&
                       (!HasMaximumFloor || MaxFloor >= floor);
        }

        /// <summary>
        /// Math to calculate the date Easter sunday.
        /// </summary>
        /// <param name="year">Year we want to calculate in.</param>
        /// <returns>Returns the date and time of Easter Sunday.</returns>
        public static DateTime EasterSunday(int year) {
            int day   = 0;
            int month = 0;

            int g = year % 19;
            int c = year / 100;
            int h = (c - c / 4 - (8 * c + 13) / 25 + 19 * g + 15) % 30;
            int i = h - h / 28 * (1 - h / 28 * (29 / (h + 1)) * ((21 - g) / 11));
            day = i - ((year + year / 4 + i + 2 - c + c / 4) % 7) + 28;
            month = 3;

            if (day > 31) {
                month++;
                day -= 31;
            }

            return new DateTime(year, month, day);
        }

        /// <summary>
        /// The max floor only matters when the room is not pinned to a specific floor.
        /// </summary>
        bool showMaxFloor => HasMaximumFloor && !SpecificFloor;
    }
    
    /// <summary>
    /// Setting for spawning enemies in a room.
    /// </summary>
    [System.Serializable]
    public class EnemySpawnSetting
    {
        public bool SpecificEnemy;
        
        public List<EnemySetting> EnemySettings;
        
        public bool ReplaceEnemyIfCharacterIsPlaying;
        public FighterSetting Character;
        public EnemySetting Replacement;

        public EEnemyDifficulty Difficulty;
        
        public float SpawnChance;

        bool ShowReplacement => SpecificEnemy && ReplaceEnemyIfCharacterIsPlaying;
    }
}
