/*
 * Static helpers for the map grid. MapPathfindingSystem adds FindPath to MapData as an A* search
 * over four-way neighbours. The search routes only through tiles that are walkable but not
 * enterable, except for the destination itself, and returns only the turning points of the route,
 * from the destination back to the start. MapTileSystem builds an 8-bit mask for an IsNothing tile
 * showing which neighbours are also IsNothing, and turns it into a sprite index through a fixed
 * table.
 */
using System.Collections.Generic;
using Gameplay.Rooms.Data;
using UnityEngine;

namespace Gameplay.Rooms
{
    public static class MapPathfindingSystem
    {
        /// <summary>
        /// GValue is the step count from the start, and FValue is that count plus the straight-line
        /// distance to the goal. PreviousNode links back toward the start and is used to rebuild
        /// the path.
        /// </summary>
        public class Node
        {
            public Vector2Int Position;

            public float FValue;
            public float GValue;
            public Node PreviousNode;

            public Node(Vector2Int position)
            {
                Position = position;
            }
        }
        /// <summary>
        /// openList holds nodes found but not yet expanded; closedList holds positions already
        /// expanded. Each round takes the lowest-F node: reaching endPosition returns at once, and
        /// otherwise its four neighbours go to ExpandNode. Returns null if the open list empties
        /// first. The start tile is never checked for walkability, and when start equals end the
        /// loop finishes on the first node.
        /// </summary>
        public static List<Vector2Int> FindPath(this MapData map, Vector2Int startPosition, Vector2Int endPosition)
        {
            var openList = new List<Node>();
            var closedList = new HashSet<Vector2Int>();

            openList.Add(new Node(startPosition));

            while (openList.Count > 0)
            {
                var next = FindAndRemoveNextNode(openList);

                if (next.Position == endPosition)
                {
                    return ConstructPathOptimized(next, startPosition, endPosition);
                }

                closedList.Add(next.Position);
                
                ExpandNode(map, next, new Vector2Int(-1, 0), endPosition, closedList, openList);
                ExpandNode(map, next, new Vector2Int(0, -1), endPosition, closedList, openList);
                ExpandNode(map, next, new Vector2Int(0, 1), endPosition, closedList, openList);
                ExpandNode(map, next, new Vector2Int(1, 0), endPosition, closedList, openList);
            }

            return null;
        }

        /// <summary>
        /// Follows PreviousNode links from the end to the start and keeps only the end, the start
        /// and the tiles where the direction changes. Example: the route (0,0)→(1,0)→(2,0)→(2,1)
        /// gives [(2,1), (2,0), (0,0)], because at (1,0) the steps on both sides are (-1,0).
        /// </summary>
        private static List<Vector2Int> ConstructPathOptimized(Node current, Vector2Int startPosition, Vector2Int endPosition)
        {
            var path = new List<Vector2Int>();
            var previousPosition = current.Position;
            
            while (current != null)
            {
                // Step from the later tile to this one, compared with the next step back to detect
                // a turn. For the end tile it is zero, so the end is always kept.
                var positionDifference = current.Position - previousPosition;

                if (current.PreviousNode == null || current.PreviousNode.Position - current.Position != positionDifference)
                {
                    path.Add(current.Position);
                }

                previousPosition = current.Position;
                current = current.PreviousNode;
            }
            
            // When start equals end only one tile is collected, and the else branch still returns
            // two entries, [end, start].
            if (path.Count >= 2)
            {
                path[0] = endPosition;
                path[^1] = startPosition;
            }
            else
            {
                path.Clear();
                path.Add(endPosition);
                path.Add(startPosition);
            }

            return path;
        }
        
        /// <summary>
        /// Enterable tiles count as blocked, so routes never pass through a room; ExpandNode allows
        /// the destination as an exception. Positions outside the grid are blocked.
        /// </summary>
        public static bool IsWalkable(MapData map,  Vector2Int position)
        {
            if (!map.IsInBounds(position))
                return false;

            return map.Map[position.x, position.y].CanBeWalked && !map.Map[position.x, position.y].CanBeEntered;
        }
        
        private static void ExpandNode(MapData map, Node current, Vector2Int offset, Vector2Int end, HashSet<Vector2Int> closedList, List<Node> openList)
        {
            var nextPosition = current.Position + offset;

            // Positions already expanded are final and never revisited.
            if (closedList.Contains(nextPosition))
                return;

            if (!IsWalkable(map, nextPosition) && nextPosition != end)
                return;

            // Always 1 here, because every offset is a single orthogonal step.
            var distance = Vector2Int.Distance(current.Position, nextPosition);

            var walkCost = 1f;
            var gValue = current.GValue + distance * walkCost;

            // Linear search of the open list. An existing node takes the new route when it is no
            // longer than the one it has; otherwise the neighbour is added as a new node.
            Node node = openList.Find(n => n.Position == nextPosition);

            if (node != null)
            {
                if (node.GValue < gValue)
                    return;
            }
            else
            {
                node = new Node(nextPosition);
                openList.Add(node);
            }

            node.PreviousNode = current;
            node.GValue = gValue;
            node.FValue = gValue + Vector2Int.Distance(nextPosition, end);
        }
        
        /// <summary>
        /// Linear scan for the lowest FValue. On ties the node added earliest wins, because only a
        /// strictly lower value replaces the choice. The list must not be empty.
        /// </summary>
        public static Node FindAndRemoveNextNode(List<Node> nodes)
        {
            var lowestF = float.MaxValue;
            var resultIndex = -1;

            for (var i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].FValue < lowestF)
                {
                    lowestF = nodes[i].FValue;
                    resultIndex = i;
                }
            }

            var result = nodes[resultIndex];
            nodes.RemoveAt(resultIndex);
            return result;
        }
    }
    
    
    public class MapTileSystem
    {
        private static void SetFlag(ref byte value, MapTileIndexMask mask)
        {
            value |= (byte)mask;
        }

        /// <summary>
        /// True only when every bit of the mask is set; with these single-bit masks that means that
        /// one bit.
        /// </summary>
        private static bool GetFlag(byte value, MapTileIndexMask mask)
        {
            return (value & (byte)mask) == (byte)mask;
        }

        /// <summary>
        /// One bit per neighbour direction. All eight fit in a byte, which is why the helpers cast
        /// to byte.
        /// </summary>
        private enum MapTileIndexMask : uint
        {
            NorthWest = 1 << 0,
            North     = 1 << 1,
            NorthEast = 1 << 2,
            West      = 1 << 3,
            East      = 1 << 4,
            SouthWest = 1 << 5,
            South     = 1 << 6,
            SouthEast = 1 << 7,
        }

        /// <summary>
        /// Only IsNothing tiles get a computed index, and any other tile returns 0 directly. Each
        /// orthogonal neighbour sets its bit when it is IsNothing, and a neighbour outside the grid
        /// leaves its bit clear.
        /// </summary>
        public static uint CalculateTileIndex(MapTileData tile, MapData map)
        {
            byte tileIndex = 0;
            if (!tile.IsNothing)
                return 0;

            var x = tile.Position.x;
            var y = tile.Position.y;

            var mapHeight = map.Map.GetLength(1);
            var mapWidth = map.Map.GetLength(0);
            
            if (y < mapHeight - 1 && map.Map[x, y + 1].IsNothing)
            {
                SetFlag(ref tileIndex, MapTileIndexMask.North);
            }
            
            if (y > 0 && map.Map[x, y - 1].IsNothing)
            {
                SetFlag(ref tileIndex, MapTileIndexMask.South);
            }
            
            if (x < mapWidth - 1 && map.Map[x + 1, y].IsNothing)
            {
                SetFlag(ref tileIndex, MapTileIndexMask.East);
            }
            
            if (x > 0 && map.Map[x - 1, y].IsNothing)
            {
                SetFlag(ref tileIndex, MapTileIndexMask.West);
            }
            
            
            // A diagonal bit is set only when both orthogonal bits beside it are set and the
            // diagonal neighbour is IsNothing. Example: North, West and NorthWest neighbours all
            // IsNothing give 2 | 8 | 1 = 0b0000_1011, which maps to 3. If West were not IsNothing,
            // the NorthWest bit would stay clear, the mask would be 2, and it would map to 0.
            if (y < mapHeight - 1 && x > 0 &&
                GetFlag(tileIndex, MapTileIndexMask.North) &&
                GetFlag(tileIndex, MapTileIndexMask.West) &&
                map.Map[x - 1, y + 1].IsNothing)
            {
                SetFlag(ref tileIndex, MapTileIndexMask.NorthWest);
            }
            
            if (y < mapHeight - 1 && x < mapWidth - 1 &&
                GetFlag(tileIndex, MapTileIndexMask.North) &&
                GetFlag(tileIndex, MapTileIndexMask.East) &&
                map.Map[x + 1, y + 1].IsNothing)
            {
                SetFlag(ref tileIndex, MapTileIndexMask.NorthEast);
            }
            
            if (x > 0 && y > 0 && GetFlag(tileIndex, MapTileIndexMask.South) &&
                GetFlag(tileIndex, MapTileIndexMask.West) &&
                map.Map[x - 1, y - 1].IsNothing)
            {
                SetFlag(ref tileIndex, MapTileIndexMask.SouthWest);
            }
            
            if (y > 0 && x < mapWidth - 1 &&
                GetFlag(tileIndex, MapTileIndexMask.South) &&
                GetFlag(tileIndex, MapTileIndexMask.East) &&
                map.Map[x + 1, y - 1].IsNothing)
            {
                SetFlag(ref tileIndex, MapTileIndexMask.SouthEast);
            }
            
            return CalculateTileSpriteIndex(tileIndex);
        }

        /// <summary>
        /// Fixed table from neighbour mask to sprite index. Any mask not listed falls through to
        /// 46, the same index as an empty mask.
        /// </summary>
        public static uint CalculateTileSpriteIndex(uint bytes)
        {
            switch (bytes)
            {
                case 0b0000_0010:
                    return 0;
                case 0b0000_1000:
                    return 1;
                case 0b0000_1010:
                    return 2;
                case 0b0000_1011:
                    return 3;
                case 0b0001_0000:
                    return 4;
                case 0b0001_0010:
                    return 5;
                case 0b0001_0110:
                    return 6;
                case 0b0001_1000:
                    return 7;
                case 0b0001_1010:
                    return 8;
                case 0b0001_1011:
                    return 9;
                case 0b0001_1110:
                    return 10;
                case 0b0001_1111:
                    return 11;
                case 0b0100_0000:
                    return 12;
                case 0b0100_0010:
                    return 13;
                case 0b0100_1000:
                    return 14;
                case 0b0100_1010:
                    return 15;
                case 0b0100_1011:
                    return 16;
                case 0b0101_0000:
                    return 17;
                case 0b0101_0010:
                    return 18;
                case 0b0101_0110:
                    return 19;
                case 0b0101_1000:
                    return 20;
                case 0b0101_1010:
                    return 21;
                case 0b0101_1011:
                    return 22;
                case 0b0101_1110:
                    return 23;
                case 0b0101_1111:
                    return 24;
                case 0b0110_1000:
                    return 25;
                case 0b0110_1010:
                    return 26;
                case 0b0110_1011:
                    return 27;
                case 0b0111_1000:
                    return 28;
                case 0b0111_1010:
                    return 29;
                case 0b0111_1011:
                    return 30;
                case 0b0111_1110:
                    return 31;
                case 0b0111_1111:
                    return 32;
                case 0b1101_0000:
                    return 33;
                case 0b1101_0010:
                    return 34;
                case 0b1101_0110:
                    return 35;
                case 0b1101_1000:
                    return 36;
                case 0b1101_1010:
                    return 37;
                case 0b1101_1011:
                    return 38;
                case 0b1101_1110:
                    return 39;
                case 0b1101_1111:
                    return 40;
                case 0b1111_1000:
                    return 41;
                case 0b1111_1010:
                    return 42;
                case 0b1111_1011:
                    return 43;
                case 0b1111_1110:
                    return 44;
                case 0b1111_1111:
                    return 45;
                case 0b0000_0000:
                    return 46;

                default:
                    return 46;
            }
        }
    }
}
