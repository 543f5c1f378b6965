/*
 * Keeps an Image showing the current map tile's room sprite of the configured SpriteType. It polls
 * the game state at Start and every Update, and reassigns the sprite only when the tile's room
 * prefab changes. While the game, its data, the tile or its room setting is missing, the Image is
 * left as it is.
 */
using UnityEngine;
using UnityEngine.UI;
using Gameplay;
using Gameplay.Rooms.Data;
using Gameplay.Rooms;

namespace UI
{
    public class ApplyRoomSprite : MonoBehaviour
    {
        public Image Image;
        public ERoomSpriteType SpriteType;
        private Room _currentRoom;

        public void Start()
        {
            UpdateSpriteIfNeeded();
        }

        public void Update()
        {
            UpdateSpriteIfNeeded();
        }

        private void UpdateSpriteIfNeeded()
        {
            if (Game.Instance != null && Game.Instance.Data != null)
            {
                MapTileData tileData = Game.Instance.Data.MapData.CurrentMapTile;
                if (tileData != null && tileData.RoomSetting != null)
                {
                    Room room = tileData.RoomSetting.Prefab;
                    
                    // Only change the sprite if it has changed
                    if (room != _currentRoom)
                    {
                        _currentRoom = room;
                        Image.sprite = _currentRoom.GetRoomSprite(SpriteType);
                    }
                }
            }
        }
    }
}
