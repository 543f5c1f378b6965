using System;
using System.Collections.Generic;
using Gameplay.Enemies.Settings;
using Gameplay.Rooms.Data;
using Sirenix.Serialization;
using UnityEngine;
using Utils;
using Random = System.Random;

namespace Gameplay.Rooms.Settings
{
    /// <summary>
    /// Setting for highlighting of menu in between floors (floor cleared)
    /// </summary>
    [Serializable]
    public class MapHighlight {
        public Sprite Sprite;
        public string Title;
        public string Description;
        public EMapTileType Type;
    }
    
    /// <summary>
    /// Setting defining how a specific Map can look like with its size and possible fights etc.
    /// </summary>
    public class MapSetting : ScriptableObjectGUID {
        /// <summary>
        /// The grid is fixed at 10 by 10 regardless of MapSize, and Odin serializes it because
        /// Unity cannot serialize multidimensional arrays.
        /// </summary>
        [OdinSerialize]
        public EMapTileType[,] MapTiles = new EMapTileType[10, 10];

        public string[] Hotkeys;
        public Vector2Int MapSize;
        public EMapType MapType;

        public FloorSpawnSetting FloorSpawnSetting;

        /// <summary>
        /// Generates map data based on this setting.
        /// Also generates map with <see cref="MapTileset"/>from project settings
        /// </summary>
        /// <param name="rnd">Random seed</param>
        /// <param name="floor">Floor generated on</param>
        /// <returns>New map data</returns>
        public MapData GenerateData(Random rnd, int floor, List<EMapType> visitedMaps, List<string> bossesToIgnore) {
            var mapData = new MapData {
                Setting = this,
                Floor = floor
            };

            var tileset = Platforms.Runtime.Configuration.TileSets.RandomItem(rnd);
            mapData.GenerateMap(rnd, tileset, visitedMaps, bossesToIgnore);
            return mapData;
        }
    }

    /// <summary>
    /// Tileset defining how the map is supposed to look
    /// </summary>
    public class MapTileset : ScriptableObjectGUID {
        public Sprite[] Sprites;
        public Sprite FloorSprite;
    }
}
