/*
 * Drives one falling item in the pachinko board, from setup through its landing. Init wires in the
 * machine and tooltip and styles the item from its pickup data, and ChangeItem restyles it in
 * place. Each physics step checks whether the item reached the floor or a bucket and reports that
 * to the machine as the end of the turn. Collisions play a throttled bounce sound, and pointer
 * hover shows or hides the shared tooltip.
 */
using Gameplay.Abilities.ItemEffects;
using Gameplay.Items;
using Gameplay.Items.Data;
using System;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Gameplay.Items
{
    public class PachinkoItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public string NormalLayer;
        public string HoverLayer;

        public Image Sprite;
        public Canvas Canvas;
        public SpriteRenderer Bubble;
        public Collider2D MainCollider;
        internal Rigidbody2D Rigidbody2D;
        internal PickupItemData Data;
        private PachinkoMachine _machine;
        private ToolTip _tooltip;
        private bool _isHovered;
        private UpdateItemEffectColor _colorUpdater;
        private double _lastImpactTime;
        /// <summary>
        /// Must run before the item is used, because FixedUpdate, ChangeItem and hover all rely on
        /// the machine, data, tooltip and color updater set here.
        /// </summary>
        public void Init(ToolTip tooltip, PachinkoMachine machine, PickupItemData data)
        {
            this._machine = machine;
            this._tooltip = tooltip;
            Rigidbody2D = GetComponent<Rigidbody2D>();
            gameObject.layer = data.Material.Layer;

            Data = data;
            // Color and image both get the same Random seeded from data.Seed, so equal seeds give
            // equal looks as long as the two calls keep this order.
            var random = new System.Random(data.Seed);
            Sprite.color = data.Setting.GetColor(random);
            Sprite.sprite = data.Setting.GetImage(random);
            Bubble.color = data.GetBubbleColor();

            // Added once here only; ChangeItem keeps this updater and hands it the new data.
            this._colorUpdater = gameObject.AddComponent<UpdateItemEffectColor>();
            this._colorUpdater.Init(Data, this.Sprite, true);
        }

        /// <summary>
        /// Needs Init to have run first, since it reuses the color updater created there instead of
        /// adding another one.
        /// </summary>
        public void ChangeItem(PickupItemData data)
        {
            gameObject.layer = data.Material.Layer;

            Data = data;
            var random = new System.Random(data.Seed);
            Sprite.color = data.Setting.GetColor(random);
            Sprite.sprite = data.Setting.GetImage(random);
            Bubble.color = data.GetBubbleColor();
            this._colorUpdater.ChangeItem(Data);
        }


        public void Update()
        {
            if (_machine != null)
            {
                // Moves the item's canvas to HoverLayer while the claw machine overview is open,
                // and back to NormalLayer once it closes.
                if(Game.Instance.ClawMachineOverview.IsShown()) {
                    Canvas.sortingLayerName = HoverLayer;
                } else {
                    Canvas.sortingLayerName = NormalLayer;
                }
            }
        }

        public virtual void FixedUpdate()
        {
            // Unity's null check is also true for destroyed objects, so the item removes itself
            // once its machine or box is gone.
            if (_machine == null || _machine.PachinkoBox == null)
            {
                Destroy(gameObject);
                return;
            }

            // The floor is checked before the bucket, so an item touching both ends the turn as a
            // miss.
            if (_machine.PachinkoBox.FloorTrigger.IsTouching(MainCollider))
            {
                _machine.EndTurn(false);
                return;
            }
            if (_machine.PachinkoBox.IsInsideBucket(MainCollider))
            {
                _machine.EndTurn(true);
                return;
            }
        }

        public void OnCollisionEnter2D(Collision2D other)
        {
            // Only hits faster than 1 unit/s play a sound, at most one every 0.25 s; impacts at
            // 1.0, 1.1 and 1.3 s sound at 1.0 and 1.3.
            if (other.relativeVelocity.magnitude > 1f)
            {
                if (Time.time - _lastImpactTime > .25)
                {
                    AudioSystem.PlaySoundEffect(Platforms.Runtime.Configuration.AudioSettings.PachinkoBounceSound, transform.position);
                    _lastImpactTime = Time.time;
                }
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
            // The flag makes Hide run only after this item's own Show, so leaving an item without
            // data leaves the tooltip alone.
            if (_isHovered)
            {
                _tooltip.Hide();
                _isHovered = false;
            }
        }
    }
}
