/*
 * Shows a reward item as a physics object on a UI canvas, with a tooltip on hover. Init stores the
 * owner and tooltip and styles the item from its seeded pickup data. Each frame it raises the item
 * above the others while the pachinko machine is active and the item matches the highlighted one.
 * Each physics step removes the item once its owner is gone.
 */
using Gameplay.Abilities.ItemEffects;
using Gameplay.Items;
using Gameplay.Items.Data;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Gameplay.Items
{
    public class PhysicalRewardItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Image Sprite;
        public Collider2D MainCollider;
        internal Rigidbody2D Rigidbody2D;
        internal PickupItemData Data;
        private MonoBehaviour _parent;
        private ToolTip _tooltip;
        private bool _isHovered;
        private UpdateItemEffectColor _colorUpdater;
        public Canvas Canvas;
        /// <summary>
        /// Must run before Update, which reads Data each frame, and before hover, which uses the
        /// tooltip.
        /// </summary>
        public void Init(ToolTip tooltip, MonoBehaviour parent, PickupItemData data)
        {
            this._parent = parent;
            this._tooltip = tooltip;
            Rigidbody2D = GetComponent<Rigidbody2D>();
            gameObject.layer = data.Material.Layer;

            Data = data;
            // Seeding from data.Seed makes the same data always produce the same color and sprite.
            var random = new System.Random(data.Seed);
            Sprite.color = data.Setting.GetColor(random);
            Sprite.sprite = data.Setting.GetImage(random);

            // Sets the default sorting right away, so the item is placed correctly before its
            // first Update.
            Canvas.overrideSorting = true;
            Canvas.sortingLayerName = "Items";
            Canvas.sortingOrder = 0;

            this._colorUpdater = gameObject.AddComponent<UpdateItemEffectColor>();
            this._colorUpdater.Init(Data, this.Sprite, true);
        }

        public virtual void FixedUpdate()
        {
            // Unity treats a destroyed parent as null, so this item goes away with the object that
            // owns it.
            if (_parent == null)
            {
                Destroy(gameObject);
                return;
            }

        }

        public void Update()
        {
            bool shouldHighlight = false;
            // Highlighting applies only while the pachinko machine is active and some item is
            // highlighted; otherwise the item falls back to Items order 0.
            if (Game.Instance.PachinkoMachine.IsActive)
            {
                if (ItemOverlayDisplay.HighlightedItem != null)
                {
                    shouldHighlight = Data.IsSimilarTo(ItemOverlayDisplay.HighlightedItem);
                }
            }
            if (shouldHighlight)
            {
                Canvas.overrideSorting = true;
                // DungeonUI with order 1 lifts matching items above the ones left on the Items
                // layer.
                Canvas.sortingLayerName = "DungeonUI";
                Canvas.sortingOrder = 1;
            }
            else
            {
                Canvas.overrideSorting = true;
                Canvas.sortingLayerName = "Items";
                Canvas.sortingOrder = 0;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Data != null)
            {
                _isHovered = true;
                _tooltip.Show(Data);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // The flag makes Hide run only after this item called Show, so the tooltip isn't
            // hidden for an item that never opened it.
            if (_isHovered)
            {
                _tooltip.Hide();
                _isHovered = false;
            }
        }
    }
}
