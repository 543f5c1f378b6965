/*
 * Runs the map screen shown between rooms. DecideNextRoom is a coroutine that shows the map,
 * builds one MapNode per tile and a MapFighter marker when needed, and then waits until the player
 * reaches an enterable tile. Keyboard input, the on-screen buttons and node clicks only set
 * _targetTile and _targetTilePosition. Update then moves the marker toward that target each frame
 * and calls EnterRoom when it arrives. An enterable tile sets _hasEnteredNextRoom, which stops
 * input, movement and any path walk and lets DecideNextRoom close the map; an Exit tile also sets
 * FloorChange and NextMap so the next call rebuilds the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Doozy.Runtime.UIManager.Containers;
using Gameplay.Fighters;
using Gameplay.Rooms.Data;
using Platforms;
using Platforms.Settings;
using Sirenix.OdinInspector;
using UI;
using UI.Colors;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Random = System.Random;

namespace Gameplay.Rooms
{
    public class Map : MonoBehaviour
    {
        public float Scale;
        public Vector2 Offset;
        public MapNode NodePrefab;
        public MapFighter FighterPrefab;
        public Transform FighterParent;
        public Transform NodeContainer;
        public Transform MapButtonsParent;
        public ExposedButton UpButton;
        public ExposedButton DownButton;
        public ExposedButton RightButton;
        public ExposedButton LeftButton;
        public GameObject MapGameObject;
        public SpriteRenderer MapBackgroundImage;

        internal bool ForceFloorChange;
        internal bool FloorChange;
        internal MapData NextMap;
        
        /// <summary>
        /// False until the first Init. Update does nothing before then, and DecideNextRoom builds
        /// the map on its first show because of it.
        /// </summary>
        private bool _hasBeenGenerated;
        /// <summary>
        /// Set by EnterRoom when an enterable tile is reached and cleared at the start of each
        /// DecideNextRoom. While it is true, input, marker movement and path walking all stop.
        /// </summary>
        private bool _hasEnteredNextRoom;
        private MapFighter _fighter;
        private Vector2 _offset;
        private MapNode[,] _nodes;
        private Vector2Int _targetTilePosition;
        /// <summary>
        /// World position of the background as placed in the scene, captured in Awake. Each Init
        /// offsets from this original and not from the result of an earlier Init.
        /// </summary>
        private Vector3 _backgroundPosition;
        /// <summary>
        /// The running MoveAlongPath coroutine, kept so that a new click can stop the old walk
        /// first.
        /// </summary>
        private Coroutine _pathRoutine;
        /// <summary>
        /// The tile the marker is heading to. It is null until the player picks one, so a freshly
        /// shown map never enters a room on its own; _targetTilePosition is the grid cell that
        /// MoveFighter steers toward.
        /// </summary>
        private MapTileData _targetTile;

        public void Awake()
        {
            _backgroundPosition = MapBackgroundImage.transform.position;
        }

        
        /// <summary>
        /// Coroutine meant to be run until it ends. The map stays open until the player enters a
        /// room and closes half a second after that.
        /// </summary>
        public IEnumerator DecideNextRoom(Random rnd)
        {
            // Forgets the previous destination, so nothing is entered until the player picks a new
            // tile.
            _targetTile = null;
            
            Runtime.Instance.MusicPlayer.StartPlaylist(Runtime.Configuration.AudioSettings.MapPlaylist);
            
            MapGameObject.SetActive(true);
            MapBackgroundImage.gameObject.SetActive(true);
           
            Game.Instance.MapUI.Show();
            
            _hasEnteredNextRoom = false;
            
            // If we enter the same floor through an exit again we regenerate the map with new rooms
            if (!_hasBeenGenerated || FloorChange)
            {
                // Init discards all nodes and the marker and rebuilds them from
                // Game.Instance.Data.MapData.
                Init(rnd);
            }

            // Reset after the check so that reopening the same floor keeps the existing nodes.
            // EnterRoom sets it again when an Exit is reached.
            FloorChange = false;

            while (!_hasEnteredNextRoom)
            {
                // Yielding a value that isn't a wait instruction resumes on the next frame, so
                // this polls the flag once per frame.
                yield return true;
            }
            yield return new WaitForSeconds(0.5f);


            Game.Instance.MapUI.Hide();
            MapGameObject.SetActive(false);
            MapBackgroundImage.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Called by MoveFighter when the marker arrives at _targetTile. A tile that can be walked
        /// but not entered only becomes the current tile and plays the move sound, and the map
        /// stays open. An enterable tile ends the map session.
        /// </summary>
        private void EnterRoom(MapTileData tile)
        {
            // Only the first arrival in a session counts.
            if(_hasEnteredNextRoom)
                return;
            
            // Exit current room
            var currentRoom = Game.Instance.Data.MapData.CurrentMapTile;

            if (tile != currentRoom && currentRoom != null)
            {
                ExitRoom(Game.Instance.Data.MapData.CurrentMapTile);
            }

            // The current tile is updated before the CanBeEntered check, so a tile that is only
            // passed through still becomes the start point for later input and pathfinding.
            Game.Instance.Data.MapData.SetCurrenTile(tile);

            if (!tile.CanBeEntered)
            {
                _hasEnteredNextRoom = false;
                AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.MapMoveSound, _fighter.transform.position, 0.0f);
                return;
            }
            
            AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.MapMoveSound, _fighter.transform.position, 0.0f);

            _hasEnteredNextRoom = true;

            if (tile.Type == EMapTileType.Exit)
            {
                FloorChange = true;
                AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.MapEnterDoorSound, _fighter.transform.position, 0.0f);

                NextMap = tile.NextMapData;
            }
        }

        private void ExitRoom(MapTileData room)
        {
        }

        public void Update()
        {
            // Runs before the generation check, so the on-screen arrows follow the mouse-input
            // setting even before the first map is built.
            MapButtonsParent.gameObject.SetActive(Runtime.Settings.ActiveSettings.ShowMouseInputs == OnOff.On);
            if (!_hasBeenGenerated)
                return;
            
            HandlePlayerInput();
            MoveFighter();
        }

        private void MoveFighter()
        {
            if(_hasEnteredNextRoom)
                return;
            
            if (_fighter != null)
            {
                var current = _fighter.transform.localPosition;
                var target = MapToWorldPosition(_targetTilePosition);

                // Moves 10 units per second regardless of frame rate; MoveTowards stops exactly on
                // the target without overshooting.
                _fighter.transform.localPosition = Vector2.MoveTowards(current, target, Time.deltaTime * 10f);

                if (_targetTile != null)
                {
                    // Arrival means being within 0.05 units of the target. The current-tile check
                    // keeps EnterRoom from being called every frame while the marker rests on a
                    // tile it has already reached.
                    if (Game.Instance.Data.MapData.CurrentMapTile != _targetTile && Vector2.Distance(_fighter.transform.localPosition, target) < 0.05f)
                    {
                        EnterRoom(_targetTile);
                    }
                } 
            }
        }

        private void HandlePlayerInput()
        {
            if(_hasEnteredNextRoom)
                return;
            
            // Input is ignored while a popup is open.
            if (Game.Instance.IsPopupShown(true))
            {
                return;
            }
            
            var map = Game.Instance.Data.MapData;
            var player = Rewired.ReInput.players.GetPlayer(0);

            // Only one direction per frame is handled, in the order left, right, up, down.
            if (LeftButton.Clicked(true, true) || player.GetButtonDown(RewiredConsts.Action.UILeftButton))
            {
                MovePlayerToTile(map.CurrentMapPosition + new Vector2Int(-1, 0));
            }else if (RightButton.Clicked(true, true) || player.GetButtonDown(RewiredConsts.Action.UIRightButton))
            {
                MovePlayerToTile(map.CurrentMapPosition + new Vector2Int(1, 0));
            } else if (UpButton.Clicked(true, true) || player.GetButtonDown(RewiredConsts.Action.UIUpButton))
            {
                MovePlayerToTile(map.CurrentMapPosition + new Vector2Int(0, 1));
            } else if (DownButton.Clicked(true, true) || player.GetButtonDown(RewiredConsts.Action.UIDownButton))
            {
                MovePlayerToTile(map.CurrentMapPosition + new Vector2Int(0, -1));
            }
        }

        /// <summary>
        /// Positions outside the grid are ignored, so pressing toward the map edge does nothing.
        /// </summary>
        public void MovePlayerToTile(Vector2Int pos)
        {
            var map = Game.Instance.Data.MapData;
            
            if (map.IsInBounds(pos))
            {
                var tile = map.Map[pos.x, pos.y];
                MovePlayerToTile(tile);
            }
        }

        /// <summary>
        /// Only sets the destination; MoveFighter does the moving over the following frames. A tile
        /// that can't be walked is ignored, and the previous destination stays.
        /// </summary>
        public void MovePlayerToTile(MapTileData tile)
        {
            if (tile.CanBeWalked)
            {
                _targetTile = tile;
                _targetTilePosition = tile.Position;
            }
        }

        public void OnNodeClicked(MapNode mapNode)
        {
            var map = Game.Instance.Data.MapData;
            
            // FindPath returns the corner points from the clicked tile back to the current one. It
            // returns null when no route exists, and the click then does nothing.
            var path = map.FindPath(map.CurrentMapPosition, mapNode.Data.Position);

            if (path != null)
            {
                // Reversed so the path runs from the current position to the clicked tile.
                path.Reverse();
                    
                // Stopping the previous walk keeps two coroutines from competing over the
                // destination.
                if(_pathRoutine != null)
                    StopCoroutine(_pathRoutine);

                _pathRoutine = StartCoroutine(MoveAlongPath(path));
            }
        }

        /// <summary>
        /// Makes each waypoint the destination in turn and waits until MoveFighter's arrival makes
        /// it the current tile. The first waypoint is the current position, so it passes at once.
        /// The walk ends early when a room is entered or when _targetTilePosition stops matching
        /// the waypoint, which happens when input picks another tile or the waypoint can't be
        /// walked.
        /// </summary>
        private IEnumerator MoveAlongPath(List<Vector2Int> path)
        {
            foreach (var p in path)
            {
                if (_hasEnteredNextRoom)
                    yield break;

                MovePlayerToTile(p);

                while (Game.Instance.Data.MapData.CurrentMapPosition != p)
                {
                    if (_hasEnteredNextRoom || _targetTilePosition != p)
                        yield break;
                    yield return true;
                }
            }
        }

        /// <summary>
        /// The +0.5 moves to the cell centre, and _offset (minus half the grid size, set in Init)
        /// centres the grid on Offset. Example: on a 7×5 grid _offset is (-3.5, -2.5), so cell (3,
        /// 2) maps to (0, 0) * Scale + Offset = Offset and cell (0, 0) maps to (-3, -2) * Scale +
        /// Offset.
        /// </summary>
        private Vector2 MapToWorldPosition(Vector2Int mapPosition)
        {
            return ((Vector2)mapPosition + new Vector2(0.5f, 0.5f) + _offset) * Scale + Offset;
        }
        
        
        /// <summary>
        /// Rebuilds all nodes and the fighter marker from Game.Instance.Data.MapData and replaces
        /// anything left by an earlier call.
        /// </summary>
        private void Init(Random rnd)
        {
            var map = Game.Instance.Data.MapData;
            NodeContainer.DestroyAllChildren();
            
            var width = map.Map.GetLength(0);
            var height = map.Map.GetLength(1);

            _targetTile = null;
            
            MapBackgroundImage.sprite = map.TileSet.FloorSprite;

            // The background covers two tiles fewer than the grid in each direction, then is
            // scaled. A 7×5 grid gives a 5×3 area times Scale.
            var bgSize = MapBackgroundImage.size;
            bgSize.x = width - 2;
            bgSize.y = height - 2;
            MapBackgroundImage.size = bgSize * Scale;

            MapBackgroundImage.transform.position = _backgroundPosition + new Vector3(Offset.x, Offset.y, 0) * Scale;
            
            _offset = new Vector2(-width / 2f, -height / 2f);

            _nodes = new MapNode[width, height];
            
            for (var x = 0; x < map.Map.GetLength(0); x++)
            {
                for (var y = 0; y < map.Map.GetLength(1); y++)
                {
                    var tileData = map.Map[x, y];
                    var node = Instantiate(NodePrefab, NodeContainer);
                    node.Init(this, tileData, map.TileSet);
                    node.transform.localPosition = MapToWorldPosition(new Vector2Int(x, y));

                    _nodes[x, y] = node;
                }
            }

            // Any earlier marker is destroyed so that only one exists.
            if (_fighter != null)
                Destroy(_fighter.gameObject);
            _fighter = Instantiate(FighterPrefab, FighterParent);
            _fighter.Init(this, Game.Instance.Data.Fighter);
            // The destination is set to the current tile so the new marker stays where it is.
            _targetTilePosition = map.CurrentMapPosition;
            _fighter.transform.position = MapToWorldPosition(map.CurrentMapPosition);

            _hasBeenGenerated = true;
        }
    }
}
