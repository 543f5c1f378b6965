/*
 * Builds and holds one floor's map. GenerateMap turns the MapSetting's grid of tile types into
 * MapTileData tiles, choosing a room for each tile, rolling its enemies and picking a follow-up
 * map for every exit tile. GenerateExitNodes then runs on the finished map: it records the map's
 * bosses as fought and generates the map data behind each exit, passing along the bosses already
 * placed by earlier exits. Every random choice draws from the passed Random in a fixed order, so
 * the same seed and settings give the same map. GetHighlights summarises the generated rooms, and
 * Save and LoadInternal write and read the state in one matching order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gameplay.Enemies.Settings;
using Gameplay.Items.Settings;
using Gameplay.Rooms.Settings;
using UnityEngine;
using Utils;
using Random = System.Random;

namespace Gameplay.Rooms.Data
{
    public class MapData
    {
        public int Floor;
        public MapSetting Setting;
        public MapTileData[,] Map;
        /// <summary>
        /// CurrentMapTile and CurrentMapPosition describe the same tile, and GenerateMap,
        /// SetCurrenTile and LoadInternal always set them together.
        /// </summary>
        public MapTileData CurrentMapTile;
        public Vector2Int CurrentMapPosition;
        public MapTileset TileSet;
        /// <summary>
        /// Persistent ids of the bosses rolled on this map, collected during GenerateMap only from
        /// Bossfight tiles.
        /// </summary>
        public List<string> SpawnedBosses;

        /// <summary>
        /// bossesToIgnore is copied and handed to each tile's enemy generation together with the
        /// bosses this map has already rolled.
        /// </summary>
        public void GenerateMap(Random rnd, MapTileset tileSet, List<EMapType> visitedMaps,
            List<string> bossesToIgnore)
        {
            // The map takes its dimensions from the setting's tile grid.
            Map = new MapTileData[Setting.MapTiles.GetLength(0), Setting.MapTiles.GetLength(1)];
            this.TileSet = tileSet;
            var width = Map.GetLength(0);
            var height = Map.GetLength(1);

            SpawnedBosses = new List<string>();
            List<RoomSetting> placedRooms = new();
            List<EnemySetting> spawnedEnemies = new();
            List<MapSetting> placedExits = new();

            bool doubleBoss = false;
            // Later boss tiles are kept only when double bosses come from the difficulty or a
            // special perk and the floor is above 5. On floor 5 or lower, every boss tile after
            // the first is emptied.
            bool wouldDoubleBoss = (Game.Instance.Data.Difficulty.DoubleBosses ||
                                    Game.HasSpecialPerk(ESpecialPerkEffect.DoubleBosses)) && Floor > 5;
            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < height; j++)
                {
                    Map[i, j] = new MapTileData();

                    // The setting grid is read with its second index flipped. With a height of 4,
                    // tile (i, 0) takes MapTiles[i, 3] and tile (i, 3) takes MapTiles[i, 0].
                    EMapTileType tileType = Setting.MapTiles[i, height - j - 1];
                    // Once the fortune token decision is made and no tokens are held, a fortune
                    // teller tile becomes a mystery claw machine before a room is chosen for it.
                    if (tileType == EMapTileType.FortuneTeller && Game.Instance.Data.MadeFortuneTokenDecision &&
                        !Game.Instance.Data.HasFortuneTokens)
                    {
                        tileType = EMapTileType.MysteryClawMachine;
                    }

                    // Reset for every tile, so only the tile holding the first boss gets flagged.
                    doubleBoss = false;
                    
                    RoomSetting room = GetRandomRoom(rnd, tileType, placedRooms);
                    if (room != null)
                    {
                        // A boss room is placed once per map unless doubling is allowed. A later
                        // boss tile becomes Empty with no room, which also makes it skip the boss
                        // bookkeeping below. With doubling, the first boss tile is marked so it
                        // can be flagged as the first of two.
                        if (room.RoomType == EMapTileType.Bossfight)
                        {
                            if (SpawnedBosses.Count > 0)
                            {
                                if (wouldDoubleBoss)
                                {
                                    placedRooms.Add(room);
                                }
                                else
                                {
                                    tileType = EMapTileType.Empty;
                                    room = null;
                                }
                            }
                            else
                            {
                                placedRooms.Add(room);
                                if (wouldDoubleBoss)
                                {
                                    doubleBoss = true;
                                }
                            }
                        }
                        else
                        {
                            placedRooms.Add(room);
                        }
                        
                    }

                    // An exit tile gets a next map for floor Floor + 1 and a seed drawn from rnd,
                    // so the next map's generation is reproducible. No enemies are rolled for exit
                    // tiles.
                    if (tileType == EMapTileType.Exit)
                    {
                        var nextMap = GetNextMap(Setting, visitedMaps, placedExits, Floor + 1, rnd);
                        placedExits.Add(nextMap);
                        Map[i, j].InitExitNode(new Vector2Int(i, j), nextMap, rnd.Next(Int32.MinValue, Int32.MaxValue),
                            Floor + 1);
                    }
                    else
                    {
                        // The copy keeps the caller's list unchanged while this tile also avoids
                        // the bosses rolled on earlier tiles.
                        List<string> bossesToAvoid = bossesToIgnore.ToList();
                        bossesToAvoid.AddRange(SpawnedBosses);
                        Map[i, j].Init(tileType, new Vector2Int(i, j), room);
                        // spawnedEnemies is shared by all tiles of the map, so each roll sees
                        // every enemy placed before it.
                        Map[i, j].GenerateEnemies(rnd, ref spawnedEnemies, Game.Instance.Data.FoughtBosses,
                            bossesToAvoid);

                        // SpawnedBosses needs to updated only if the node is a boss fight
                        if (tileType == EMapTileType.Bossfight)
                        {
                            if (doubleBoss)
                            {
                                Map[i, j].IsFirstOfTwoBosses = true;
                            }
                            // Only enemies with a boss difficulty are recorded. Any other enemies
                            // in a boss room are not.
                            foreach (EnemySetting enemy in Map[i, j].Enemies)
                            {
                                if (enemy.Difficulty == EEnemyDifficulty.EasyBoss ||
                                    enemy.Difficulty == EEnemyDifficulty.MediumBoss ||
                                    enemy.Difficulty == EEnemyDifficulty.HardBoss)
                                {
                                    SpawnedBosses.Add(enemy.PersistentId);
                                }
                            }
                        }
                    }

                    // On a 5 by 4 map, every tile with i of 0 or 4, or j of 0 or 3, is a border
                    // tile.
                    Map[i, j].IsBorderTile = i == 0 || j == 0 || i == width - 1 || j == height - 1;

                    // If the grid has no Entrance, CurrentMapTile keeps its previous value. If it
                    // has several, the last one scanned wins.
                    if (tileType == EMapTileType.Entrance)
                    {
                        CurrentMapTile = Map[i, j];
                        CurrentMapPosition = new Vector2Int(i, j);
                    }
                }
            }

            // Tile indices are computed in a second pass because CalculateTileIndex receives the
            // whole map, so it must run after every tile has been initialised.
            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < height; j++)
                {
                    var newIndex = MapTileSystem.CalculateTileIndex(Map[i, j], this);
                    Map[i, j].TileIndex = newIndex;
                }
            }
        }

        /// <summary>
        /// Must run after GenerateMap. It adds this map's bosses to the game's fought list,
        /// skipping ids already present, and then generates the data behind each exit in scan
        /// order.
        /// </summary>
        public void GenerateExitNodes()
        {
            Game.Instance.Data.FoughtBosses.AddRange(SpawnedBosses.Except(Game.Instance.Data.FoughtBosses));
            var width = Map.GetLength(0);
            var height = Map.GetLength(1);
            List<string> bosses = new List<string>();
            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < height; j++)
                {
                    if (Map[i, j].Type == EMapTileType.Exit)
                    {
                        Map[i, j].GenerateExitMapData(bosses);
                        // The bosses of each generated exit map are accumulated, so every later
                        // exit is told about the bosses of the earlier ones.
                        bosses.AddRange(Map[i, j].NextMapData.SpawnedBosses);
                    }
                }
            }
        }

        /// <summary>
        /// Returns one highlight per room type, taken from the first tile of that type that has a
        /// sprite. If any boss room produced a highlight, only the boss highlights are returned.
        /// When a HardFight room exists, Fight highlights are dropped: tiles Fight, Fight and
        /// HardFight first give one Fight entry and one HardFight entry, and then only the
        /// HardFight entry is kept.
        /// </summary>
        public List<MapHighlight> GetHighlights()
        {
            var highlights = new List<MapHighlight>();
            var bossHighlights = new List<MapHighlight>();

            var width = Map.GetLength(0);
            var height = Map.GetLength(1);

            bool hasHardFight = false;

            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < height; j++)
                {
                    var tile = Map[i, j];
                    if (tile.RoomSetting != null)
                    {
                        if (tile.RoomSetting.RoomType == EMapTileType.Bossfight)
                        {
                            MapHighlight bossHighlight = tile.GetHighlightInfo();
                            if (bossHighlight != null)
                            {
                                bossHighlights.Add(bossHighlight);
                            }
                        }
                        if (tile.RoomSetting != null)
                        {
                            // Deduplicates by type, so a second room of an already listed type is
                            // skipped. A tile whose GetHighlightInfo returns null leaves its type
                            // open for a later tile.
                            if (highlights.All(h => h.Type != tile.RoomSetting.RoomType))
                            {
                                MapHighlight new_highlight = tile.GetHighlightInfo();
                                if (new_highlight != null)
                                {
                                    highlights.Add(new_highlight);
                                }
                            }

                            if (tile.RoomSetting.RoomType == EMapTileType.HardFight)
                            {
                                hasHardFight = true;
                            }
                        }
                    }
                }
            }

            if (hasHardFight)
            {
                highlights.RemoveAll(h => h.Type == EMapTileType.Fight);
            }

            if (bossHighlights.Count > 0)
            {
                return bossHighlights;
            }
            return highlights;
        }

        /// <summary>
        /// Picks the setting for the map behind an exit on the given floor, loosening the candidate
        /// filter in four steps until something is left. The steps are: unused settings passing
        /// ShouldSpawn(floor, true); any setting passing it; unused settings other than the current
        /// map passing ShouldSpawn(floor, false); and finally any setting passing that.
        /// </summary>
        internal static MapSetting GetNextMap(MapSetting currentMap, List<EMapType> previousMaps,
            List<MapSetting> placedExits, int floor,
            Random rng)
        {
            // placedExits holds the settings already chosen for other exits of this map, so this
            // first step keeps two exits from leading to the same map.
            var possibleMaps = Platforms.Runtime.Configuration.Maps.Where(r => !(placedExits.Contains(r)) && r.FloorSpawnSetting.ShouldSpawn(floor, true)).ToList();
            if (!possibleMaps.Any())
            {
                possibleMaps = Platforms.Runtime.Configuration.Maps.Where(r => r.FloorSpawnSetting.ShouldSpawn(floor, true)).ToList();
                if (!possibleMaps.Any())
                {
                    possibleMaps = Platforms.Runtime.Configuration.Maps
                        .Where(r => r != currentMap && !placedExits.Contains(r) && r.FloorSpawnSetting.ShouldSpawn(floor, false))
                        .ToList();
                    if (!possibleMaps.Any())
                    {
                        possibleMaps = Platforms.Runtime.Configuration.Maps
                            .Where(r => r.FloorSpawnSetting.ShouldSpawn(floor, false))
                            .ToList();
                    }
                }
            }


            // With a current map, the pick is weighted by map type transitions. Without one, it is
            // uniform.
            if (currentMap != null)
            {
                return possibleMaps.RandomItemProbability(m => CalculateMapSpawnProbability(m, currentMap, previousMaps, floor), rng);
            }
            return possibleMaps.RandomItem(rng);
        }

        /// <summary>
        /// floor is the floor of the next map. When floor + 1 is divisible by 3, only Bossfight
        /// maps get weight. GenerateMap on Floor 1 asks for floor 2, and 3 % 3 is 0, so the next
        /// map must be a boss map. On Floor 2 it asks for floor 3, and 4 % 3 is 1, so Bossfight
        /// maps get weight 0.
        /// </summary>
        private static float CalculateMapSpawnProbability(MapSetting nextMap, MapSetting currentMap, List<EMapType> previousMaps, int floor)
        {
            if ((floor + 1) % 3 == 0) // Boss
            {
                if (nextMap.MapType == EMapType.Bossfight)
                {
                    return 1f;
                }
                return 0;
            }

            if (nextMap.MapType == EMapType.Bossfight)
            {
                return 0;
            }

            // The remaining weights depend only on the current and next map types. After a Fight
            // map, a Rest map weighs 0.8 and a Fight map 0.2, so Rest is four times as likely. Any
            // pair not listed weighs 0.
            if (currentMap.MapType == EMapType.Bossfight)
            {
                if (nextMap.MapType == EMapType.Rest)
                {
                    return 1;
                }
                if (nextMap.MapType == EMapType.Fight)
                {
                    return 0.3f;
                }
            }

            if (currentMap.MapType == EMapType.Fight)
            {
                if (nextMap.MapType == EMapType.Fight)
                {
                    return 0.2f;
                }
                if (nextMap.MapType == EMapType.Rest)
                {
                    return 0.8f;
                }
            }

            if (currentMap.MapType == EMapType.Rest && nextMap.MapType == EMapType.Fight)
            {
                return 1f;
            }

            return 0f;
        }

        /// <summary>
        /// Returns null for Nothing tiles, or when no room of that type fits, which leaves the tile
        /// without a room and so without enemies. Candidates must match the tile type and pass
        /// CanSpawn against the rooms already placed on this map. The ShouldSpawn(Floor, true)
        /// filter is relaxed to false only if it leaves no candidate, and the pick is weighted by
        /// each room's CalculateProbability.
        /// </summary>
        private RoomSetting GetRandomRoom(Random rnd, EMapTileType tileType, List<RoomSetting> placedRooms)
        {
            if (tileType == EMapTileType.Nothing)
                return null;

            var possibleRooms = Platforms.Runtime.Configuration.Rooms.Where(r => r.CanSpawn(placedRooms) &&
                                                                                 r.RoomType == tileType && r.FloorSpawnSetting.ShouldSpawn(Floor, true)).ToList();
            if (!possibleRooms.Any())
            {
                possibleRooms = Platforms.Runtime.Configuration.Rooms.Where(r => r.CanSpawn(placedRooms) &&
                    r.RoomType == tileType && r.FloorSpawnSetting.ShouldSpawn(Floor, false)).ToList();
            }
            if (!possibleRooms.Any())
                return null;

            return possibleRooms.RandomItemProbability(r => r.CalculateProbability(placedRooms), rnd);
        }

        /// <summary>
        /// Sets the tile and its position together so that they agree.
        /// </summary>
        public void SetCurrenTile(MapTileData tile)
        {
            CurrentMapTile = tile;
            CurrentMapPosition = tile.Position;
        }

        /// <summary>
        /// Writes in a fixed order that LoadInternal reads back: floor, setting, current position,
        /// both dimensions, the tiles with the second index varying fastest, the tile set, and then
        /// the boss count followed by each boss id.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Floor);
            writer.WriteSetting(Setting);
            writer.Write(CurrentMapPosition);
            var north = Map.GetLength(0);
            var east = Map.GetLength(1);
            writer.Write(north);
            writer.Write(east);
            for (int x = 0; x < north; x++)
            {
                for (int y = 0; y < east; y++)
                {
                    Map[x, y].Save(writer);
                }
            }

            writer.WriteSetting(TileSet);
            writer.Write(SpawnedBosses.Count);
            foreach (string boss in SpawnedBosses)
            {
                writer.Write(boss);
            }
        }

        /// <summary>
        /// version is the save format version. From version 15 on, the boss list is count-prefixed;
        /// before that, exactly one boss id is read.
        /// </summary>
        public void LoadInternal(BinaryReader reader, uint version)
        {
            Floor = reader.ReadInt32();
            Setting = reader.ReadSetting<MapSetting>(Platforms.Runtime.Configuration.Maps);
            CurrentMapPosition = reader.ReadVector2Int();
            var north = reader.ReadInt32();
            var east = reader.ReadInt32();
            Map = new MapTileData[north, east];

            for (int x = 0; x < north; x++)
            {
                for (int y = 0; y < east; y++)
                {
                    Map[x, y] = MapTileData.Load(reader, version);
                }
            }

            // Resolved from the saved position after all tiles exist, so the saved position has to
            // lie inside the saved dimensions.
            CurrentMapTile = Map[CurrentMapPosition.x, CurrentMapPosition.y];
            TileSet = reader.ReadSetting<MapTileset>(Platforms.Runtime.Configuration.TileSets);
            SpawnedBosses = new List<string>();
            if (version >= 15)
            {
                var bossesCount = reader.ReadInt32();
                for (var i = 0; i < bossesCount; i++)
                {
                    SpawnedBosses.Add(reader.ReadString());
                }
            }
            else
            {
                SpawnedBosses.Add(reader.ReadString());
            }
        }

        public static MapData Load(BinaryReader reader, uint version)
        {
            var mapData = new MapData();
            mapData.LoadInternal(reader, version);
            return mapData;
        }

        /// <summary>
        /// Negative coordinates, and coordinates equal to or above the width or height, are out of
        /// bounds.
        /// </summary>
        public bool IsInBounds(Vector2Int pos)
        {
            if (pos.x < 0 || pos.x >= Map.GetLength(0))
                return false;
            if (pos.y < 0 || pos.y >= Map.GetLength(1))
                return false;
            return true;
        }
    }
}
