/*
 * Shows one wheel slice. Init gives it either a rolled reward item or a plain symbol sprite. Each
 * frame, Update lights the slice from the box's spin highlight, unless the item overlay is
 * highlighting an item. In that case the slice lights only if it holds that item, and its sprite
 * moves to a higher sorting layer. Pointer enter and exit show and hide the item tooltip.
 */
using Gameplay.Boxes.Settings;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Rooms.Settings;
using Platforms;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace Gameplay.Boxes
{
    public class LuckyWheelSlice : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public SpriteRenderer Renderer;
        public SpriteRenderer Background;
        public SpriteRenderer BackgroundOverlay;
        public Color NormalOverlayColor;
        public Color HighlightOverlayColor;
        public Transform CheckPoint;
        
        /// <summary>
        /// Written by LuckyWheelBox.Update while the wheel spins.
        /// </summary>
        internal bool IsHighlighted;
        internal PickupItemData RewardItem;
        internal LuckyWheelSliceSetting Setting;
        internal LuckyWheelBox Box;
        
        private bool _isHovered;

        public void Init(LuckyWheelBox luckyWheelBox, LuckyWheelSliceSetting slice, System.Random rnd)
        {
            Setting = slice;
            Box = luckyWheelBox;
            BackgroundOverlay.color = NormalOverlayColor;
            if (slice.Reward == ELuckyWheelReward.Item)
            {
                RewardItem = slice.Item.GetItem(rnd);
                Renderer.sprite = RewardItem.Setting.GetImage(rnd);
            }
            else
            {
                Renderer.sprite = slice.Symbol;
            }
        }

        /// <summary>
        /// A global overlay highlight overrides the spin highlight, and a slice with no item never
        /// matches it. The raised DungeonUI sorting is used only when that overlay highlight
        /// matches this slice.
        /// </summary>
        public void Update()
        {
            var active = IsHighlighted;

            if (ItemOverlayDisplay.HighlightedItem != null)
            {
                active = ItemOverlayDisplay.HighlightedItem == RewardItem;
            }

            if (active && ItemOverlayDisplay.HighlightedItem != null)
            {
                Renderer.sortingLayerName = "DungeonUI";
                Renderer.sortingOrder = 2;
            }
            else
            {
                Renderer.sortingLayerName = "BoxForeground";
                Renderer.sortingOrder = 5;
            }
            
            BackgroundOverlay.color = active ? HighlightOverlayColor : NormalOverlayColor;
        }

        /// <summary>
        /// The tooltip appears only for item slices. _isHovered makes exit hide only a tooltip this
        /// slice opened.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (RewardItem != null)
            {
                _isHovered = true;
                Runtime.Instance.MouseToolTip.Show(RewardItem, 1);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_isHovered)
            {
                Runtime.Instance.MouseToolTip.Hide();
                _isHovered = false;
            }
        }
    }
}
