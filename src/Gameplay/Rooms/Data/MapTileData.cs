/*
 * Holds the state of one map tile: its type, room, completion, rolled enemies and, for exits, the
 * setting, seed and floor of the map it leads to. MapData creates each tile with InitExitNode, or
 * with Init followed by GenerateEnemies. GenerateEnemies rolls enemies from the room's spawn
 * settings and shares a list of enemies already placed on the map. GenerateExitMapData builds the
 * next map from the stored seed. The name, description, sprite and highlight methods derive
 * display data and prefer the tile's boss when there is one, and Save and LoadInternal handle the
 * fields in one order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gameplay.Enemies.Settings;
using Gameplay.Items.Settings;
using Gameplay.Rooms.Settings;
using UnityEngine;
using Random = System.Random;
using Utils;

namespace Gameplay.Rooms.Data
{
    public class MapTileData
    {
        public Vector2Int Position;
        public EMapTileType Type;
        public bool Completed;
        /// <summary>
        /// Neither written by Save nor read by LoadInternal.
        /// </summary>
        public bool CannotEnter;
        /// <summary>
        /// Set by MapData once every tile of the map exists, and saved with the tile.
        /// </summary>
        public uint TileIndex;

        public RoomSetting RoomSetting;
        public MapSetting NextMapSetting;
        /// <summary>
        /// Filled by GenerateExitMapData for exit tiles. It is not part of the saved data.
        /// </summary>
        public MapData NextMapData;
        public int NextMapSeed;
        public int NextMapFloor;
        public List<EnemySetting> Enemies;
        public bool IsBorderTile;
        public bool IsFirstOfTwoBosses;

        /// <summary>
        /// Evaluates as (CanBeWalked &amp;&amp; !Completed &amp;&amp; RoomSetting != null) || Exit.
        /// An exit tile can be entered even when completed, while any other tile needs a room and
        /// must not be completed yet.
        /// </summary>
        public bool CanBeEntered => CanBeWalked && !Completed && RoomSetting != null || Type == EMapTileType.Exit;
        /// <summary>
        /// Entrance tiles are not walkable, so they can never be entered either.
        /// </summary>
        public bool CanBeWalked => Type != EMapTileType.Nothing && Type != EMapTileType.Entrance && Type != EMapTileType.Abyss;
        public bool IsNothing => Type == EMapTileType.Nothing;

        /// <summary>
        /// Exit tiles carry no room and an empty enemy list. The list has to exist because Save
        /// writes its count.
        /// </summary>
        public void InitExitNode(Vector2Int position, MapSetting nextMap, int seed, int floor)
        {
            Type = EMapTileType.Exit;
            Position = position;
            RoomSetting = null;
            Completed = false;
            NextMapSetting = nextMap;
            NextMapSeed = seed;
            NextMapFloor = floor;
            IsFirstOfTwoBosses = false;
            Enemies = new List<EnemySetting>();
        }

        /// <summary>
        /// Does nothing for non-exit tiles. A new Random from the stored seed means the same exit
        /// always generates the same next map for the same inputs.
        /// </summary>
        public void GenerateExitMapData(List<string> otherBosses)
        {
            if (Type == EMapTileType.Exit)
            {
                NextMapData = NextMapSetting.GenerateData(new Random(NextMapSeed), NextMapFloor, Game.Instance.Data.VisitedMaps, otherBosses);
            }
        }

        public void Init(EMapTileType tileType, Vector2Int position, RoomSetting setting)
        {
            Type = tileType;
            Position = position;
            RoomSetting = setting;
            // Empty and Nothing tiles count as completed from the start, and every other type
            // starts open.
            Completed = tileType == EMapTileType.Empty || tileType == EMapTileType.Nothing;
            IsFirstOfTwoBosses = false;
            Enemies = new List<EnemySetting>();
        }

        /// <summary>
        /// Only a GrannyLair tile changes. It becomes a GrannyFight with the configured room and
        /// rolls enemies with no shared history, so it ignores other tiles' enemies and bosses.
        /// </summary>
        public void ChangeToGrannyBossRoom(Random rnd)
        {
            if (Type == EMapTileType.GrannyLair)
            {
                Type = EMapTileType.GrannyFight;
                RoomSetting = Platforms.Runtime.Configuration.GrannyBossfightRoom;
                Completed = false;
                Enemies = new List<EnemySetting>();
                IsFirstOfTwoBosses = false;
                GenerateEnemiesSimple(rnd);
            }
        }

        /// <summary>
        /// Enemies is reset first, so a roomless or non-combat tile ends with none. Fresh empty
        /// lists mean the roll sees no enemies or bosses from anywhere else.
        /// </summary>
        public void GenerateEnemiesSimple(Random rnd)
        {
            Enemies = new List<EnemySetting>();
            List<EnemySetting> spawnedEnemies = new();
            if (RoomSetting != null && RoomSetting.IsCombat())
            {
                Enemies = GenerateEnemyList(rnd, ref spawnedEnemies, new List<string>(), new List<string>());
            }
        }

        /// <summary>
        /// alreadySpawnedEnemies is shared by the caller across tiles and grows by every enemy
        /// picked here.
        /// </summary>
        public void GenerateEnemies(Random rnd, ref List<EnemySetting> alreadySpawnedEnemies, List<string> alreadyVisitedBosses, List<string> bossesInSameFloor)
        {
            Enemies = new List<EnemySetting>();
            if (RoomSetting != null && RoomSetting.IsCombat())
            {
                Enemies = GenerateEnemyList(rnd, ref alreadySpawnedEnemies, alreadyVisitedBosses, bossesInSameFloor);
            }
        }
        
        private List<EnemySetting> GenerateEnemyList(Random rng, ref List<EnemySetting> alreadySpawnedEnemies, List<string> alreadyVisitedBosses, List<string> bossesInSameFloor)
        {
            var enemyList = new List<EnemySetting>();

            // Each spawn setting rolls on its own, and NextDouble gives a value in [0, 1). A
            // SpawnChance of 0.25 spawns about one time in four, 1 always spawns and 0 never does.
            // Each success adds exactly one enemy.
            foreach (var spawnSetting in this.RoomSetting.EnemySpawnSettings)
            {
                if (rng.NextDouble() < spawnSetting.SpawnChance)
                {
                    var possibles = GetPossibleEnemies(spawnSetting);

                    // Copied before the pick, so the probability callback sees the enemies placed
                    // before this pick, while enemyList holds the ones already chosen for this
                    // room.
                    var spawnedEnemies = alreadySpawnedEnemies.ToList();

                    var choosed = possibles.RandomItemProbability(
                        e => e.CalculateSpawnProbability(this.RoomSetting.IsBossFight(), alreadyVisitedBosses, bossesInSameFloor, enemyList, spawnedEnemies), rng);

                    enemyList.Add(choosed);
                    // Added to both lists so that later slots in this room and later tiles see the
                    // pick.
                    alreadySpawnedEnemies.Add(choosed);
                }
            }

            return enemyList;
        }

        /// <summary>
        /// A specific spawn setting uses its own list, or only its replacement when the current
        /// fighter's setting is the character it names. Otherwise every configured enemy of the
        /// setting's difficulty is a candidate.
        /// </summary>
        private List<EnemySetting> GetPossibleEnemies(EnemySpawnSetting spawnSetting)
        {
            if (spawnSetting.SpecificEnemy)
            {
                if (spawnSetting.ReplaceEnemyIfCharacterIsPlaying &&
                    Game.Instance.Data.Fighter.Setting == spawnSetting.Character)
                {
                    List<EnemySetting> replacementList = new List<EnemySetting>();
                    replacementList.Add(spawnSetting.Replacement);
                    return replacementList;
                }
                return spawnSetting.EnemySettings;
            }
            return Platforms.Runtime.Configuration.Enemies.Where(e => e.Difficulty == spawnSetting.Difficulty).ToList();
        }

        /// <summary>
        /// Clears the room and reopens the tile. The enemy list is left as is.
        /// </summary>
        public void ChangeType(EMapTileType newType)
        {
            Type = newType;
            RoomSetting = null;
            Completed = false;
        }
        
        /// <summary>
        /// The field order must match LoadInternal exactly.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Position);
            writer.Write((int)Type);
            writer.WriteSetting(RoomSetting);
            writer.Write(Completed);
            writer.Write(TileIndex);
            writer.Write(IsBorderTile);
            writer.WriteSetting(NextMapSetting);
            writer.Write(NextMapSeed);
            writer.Write(NextMapFloor);
            writer.Write(Enemies.Count);
            foreach (var enemySetting in Enemies)
            {
                writer.WriteSetting(enemySetting);
            }
            writer.Write(IsFirstOfTwoBosses);
        }

        public void LoadInternal(BinaryReader reader, uint version)
        {
            Position = reader.ReadVector2Int();
            Type = (EMapTileType)reader.ReadInt32();
            RoomSetting = reader.ReadSetting<RoomSetting>(Platforms.Runtime.Configuration.Rooms);
            Completed = reader.ReadBoolean();
            TileIndex = reader.ReadUInt32();
            IsBorderTile = reader.ReadBoolean();
            NextMapSetting = reader.ReadSetting<MapSetting>(Platforms.Runtime.Configuration.Maps);
            NextMapSeed = reader.ReadInt32();
            NextMapFloor = reader.ReadInt32();
            var enemiesCount = reader.ReadInt32();
            Enemies = new List<EnemySetting>();
            for (var i = 0; i < enemiesCount; i++)
            {
                var enemy = reader.ReadSetting<EnemySetting>(Platforms.Runtime.Configuration.Enemies);
                Enemies.Add(enemy);
            }
            // Saves before version 22 lack this flag, so it keeps its default of false.
            if (version >= 22)
            {
                IsFirstOfTwoBosses = reader.ReadBoolean();
            }
        }

        public static MapTileData Load(BinaryReader reader, uint version)
        {
            var mapData = new MapTileData();
            mapData.LoadInternal(reader, version);
            return mapData;
        }

        /// <summary>
        /// Prefers the boss name, then the room name, then the localized type name.
        /// </summary>
        public string GetName()
        {
            if (GetBossEnemy(out var boss))
            {
                return boss.Name.ToString();
            }

            if (RoomSetting != null)
            {
                return RoomSetting.Name.ToString();
            }

            return Type.ToLocalizedString(true);
        }

        /// <summary>
        /// For a boss tile, the room name serves as the description, since GetName already shows
        /// the boss name. Otherwise it returns the room description, a fixed text for Abyss, or an
        /// empty string.
        /// </summary>
        public string GetDescription()
        {
            if (GetBossEnemy(out var boss))
            {
                return RoomSetting.Name.ToString();
            }

            if (RoomSetting != null)
            {
                return RoomSetting.Description.ToString();
            }

            if (Type == EMapTileType.Abyss)
            {
                return LocaHelper.GetTranslation("Game/Map/Tiles/AbyssDescription");
            }

            return "";
        }

        /// <summary>
        /// Nothing, Empty and Exit tiles have no tooltip, and every other type does.
        /// </summary>
        public bool HasTooltip()
        {
            switch (Type)
            {
                case EMapTileType.Nothing:
                case EMapTileType.Empty:
                case EMapTileType.Exit:
                    return false;
            }

            return true;

        }

        /// <summary>
        /// Returns the first enemy of a boss room. A boss room with no enemies, or any other room,
        /// gives false and null.
        /// </summary>
        public bool GetBossEnemy(out EnemySetting boss)
        {
            if (RoomSetting != null && RoomSetting.IsBossFight())
            {
                foreach (EnemySetting enemy in Enemies)
                {
                    boss = enemy;
                    return true;
                }
            }
            boss = null;
            return false;
        }

        /// <summary>
        /// The boss map icon wins over the per-type icon, and the result is null when the type has
        /// no configured icon.
        /// </summary>
        public Sprite GetSprite()
        {
            if (GetBossEnemy(out var boss))
            {
                return boss.MapIcon;
            }
            
            if (Platforms.Runtime.Configuration.MapIcons.TryGetValue(Type, out var sprite))
            {
                return sprite;
            }
            return null;
        }

        /// <summary>
        /// Returns null when there is no sprite, which GetHighlights treats as no highlight.
        /// </summary>
        public MapHighlight GetHighlightInfo()
        {
            Sprite sprite = GetSprite();
            if (sprite != null)
            {
                return new MapHighlight
                {
                    Sprite = sprite,
                    Title = GetName(),
                    Description = GetDescription(),
                    Type = this.Type,
                };
            }
            return null;
        }
    }
}
