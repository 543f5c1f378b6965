/*
 * Shows one map tile and handles pointer input for it; Map.Init creates and initialises each node.
 * Init stores the tile data and tileset, picks the floor background, and for Exit tiles fills a
 * highlight list from the next map's data. UpdateSprites runs every frame, so completion and hover
 * changes show without further calls. Clicks are passed back to Map.OnNodeClicked, which does the
 * pathfinding.
 */
using System;
using Gameplay.Rooms.Data;
using Gameplay.Rooms.Settings;
using Platforms;
using Rewired.Utils.Classes.Utility;
using Sirenix.OdinInspector;
using UI;
using UI.Colors;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;

namespace Gameplay.Rooms
{
    public class MapNode : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public SpriteRenderer RoomSprite;
        public SpriteRenderer BackgroundSprite;
        public MapHighlightList HighlightList;

        /// <summary>
        /// Null until Init. Update and the pointer handlers check it, so a node that hasn't been
        /// initialised does nothing.
        /// </summary>
        internal MapTileData Data;

        private Map _map;
        private MapTileset _tileSet;
        private bool _hover;

        public void Init(Map map, MapTileData data, MapTileset tileset)
        {
            _map = map;
            _tileSet = tileset;
            Data = data;
            
            // Only IsNothing tiles that aren't on the border take a background from the tileset,
            // indexed by the tile's TileIndex; every other tile gets none.
            if (data.IsNothing && !data.IsBorderTile)
            {
                BackgroundSprite.sprite = tileset.Sprites[(int)data.TileIndex];
            }
            else
            {
                BackgroundSprite.sprite = null;
            }

            if (data.Type == EMapTileType.Exit)
            {
                HighlightList.gameObject.SetActive(true);
                HighlightList.Init(data.NextMapData.GetHighlights());
            }
            else
            {
                HighlightList.gameObject.SetActive(false);
            }
            
            UpdateSprites();
        }

        /// <summary>
        /// Completed tiles hide the room icon. Otherwise the icon is the room setting's sprite if
        /// one is assigned, else the configured icon for the tile type, else none. The colour
        /// switches to the active text colour while the pointer hovers.
        /// </summary>
        private void UpdateSprites()
        {
            if (!Data.Completed)
            {
                RoomSprite.gameObject.SetActive(true);
                RoomSprite.color = Runtime.Configuration.UIColors.GetColor(_hover ? EColorType.TextActive : EColorType.TextPrimary);
                
                if (Data.RoomSetting != null)
                {
                    RoomSprite.sprite = Data.GetSprite();
                }
                else
                {
                    if (Runtime.Configuration.MapIcons.TryGetValue(Data.Type, out var icon))
                    {
                        RoomSprite.sprite = icon;
                    }
                    else
                    {
                        RoomSprite.sprite = null;
                    }
                }
                
            }
            else
            {
                RoomSprite.gameObject.SetActive(false);
            }
            
            if (Data.IsNothing && !Data.IsBorderTile)
            {
                BackgroundSprite.sprite = _tileSet.Sprites[(int)Data.TileIndex];
            }
            else
            {
                BackgroundSprite.sprite = null;
            }
        }

        public void Update()
        {
            if (Data == null)
                return;

            UpdateSprites();

        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Data != null)
            {
                // Completed tiles and tiles without a tooltip show nothing on hover.
                if (Data.HasTooltip() && !Data.Completed)
                {
                    Runtime.Instance.MouseToolTip.Show(Data.GetName(), Data.GetDescription(), true);
                }
            }
            
            _hover = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (Data != null)
            {
                // Whether the tooltip is hidden depends on the tile having an icon, not on whether
                // a tooltip was shown.
                if (RoomSprite.sprite != null)
                {
                    Runtime.Instance.MouseToolTip.Hide();
                }
            }
            _hover = false;
        }

        /// <summary>
        /// Hides the tooltip when the node is disabled or destroyed while the pointer is over it.
        /// </summary>
        public void OnDisable()
        {
            if (_hover)
            {
                Runtime.Instance.MouseToolTip.Hide();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Data != null)
            {
                // Tiles with no icon ignore clicks, so they can't be chosen as path targets.
                if (RoomSprite.sprite != null)
                {
                    _map.OnNodeClicked(this);
                }
            }
        }
    }
}
