/*
 * Shows an item's active effects as a pulsing shader outline on either a world sprite or a UI
 * image. It also sets the shader's color-ramp blend to 1 for upgraded items and 0 otherwise. One
 * of the two Init overloads must run before Start, because the coroutine that Start launches loops
 * only while item data is set and ends at once if it is null. For each active effect whose setting
 * asks for a color change, the outline takes that color, fades in over about a second, holds for a
 * second, then fades out. ChangeItem swaps the data the running loop reads.
 */
using System.Collections;
using System.Linq;
using Gameplay.Items.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay.Abilities.ItemEffects
{
    public class UpdateItemEffectColor : MonoBehaviour
    {
        /// <summary>
        /// Property IDs are resolved once for the type and shared by every instance, so the
        /// per-frame Set calls skip string lookups.
        /// </summary>
        private static readonly int outlineAlpha = Shader.PropertyToID("_OutlineAlpha");
        private static readonly int outlineColor = Shader.PropertyToID("_OutlineColor");
        private static readonly int colorRamp = Shader.PropertyToID("_ColorRampBlend");
        private SpriteRenderer _spriteRenderer;

        private PickupItemData _data;
        private Color _currentOutlineColor;
        private float _currentOutlineAlpha;
        private Image _image;
        private bool _showItemEffects;

        public void Init(PickupItemData data, SpriteRenderer spriteRenderer, bool showItemEffects = true)
        {
            _data = data;
            _spriteRenderer = spriteRenderer;
            _currentOutlineAlpha = 0f;
            _currentOutlineColor = Color.black;
            _showItemEffects = showItemEffects;

            if (data.HasBeenUpgraded == true)
            {
                spriteRenderer.material.SetFloat(colorRamp, 1f);
            }
            else
            {
                spriteRenderer.material.SetFloat(colorRamp, 0f);
            }
        }

        /// <summary>
        /// Only the ramp blend is refreshed here; the running coroutine picks up the new item's
        /// effects on its next pass. The item passed in must not be null.
        /// </summary>
        public void ChangeItem(PickupItemData item)
        {
            _data = item;
            if (_data.HasBeenUpgraded == true)
            {
                if (_image != null)
                {
                    _image.material.SetFloat(colorRamp, 1f);
                }

                if (_spriteRenderer != null)
                {
                    _spriteRenderer.material.SetFloat(colorRamp, 1f);
                }
            }
            else
            {
                if (_image != null)
                {
                    _image.material.SetFloat(colorRamp, 0f);
                }

                if (_spriteRenderer != null)
                {
                    _spriteRenderer.material.SetFloat(colorRamp, 0f);
                }
            }
        }

        /// <summary>
        /// Image.material returns a material shared between UI graphics, so a copy is assigned
        /// first; without it, this item's ramp and outline would change every image using that
        /// material.
        /// </summary>
        public void Init(PickupItemData data, Image image, bool showItemEffects = true)
        {
            _data = data;
            _image = image;
            var uniqueMaterial = new Material(_image.material);
            _image.material = uniqueMaterial;
            _currentOutlineAlpha = 0f;
            _currentOutlineColor = Color.black;
            _showItemEffects = showItemEffects;
            if (data.HasBeenUpgraded == true)
            {
                image.material.SetFloat(colorRamp, 1f);
            }
            else
            {
                image.material.SetFloat(colorRamp, 0f);
            }
        }

        public void Start()
        {
            StartCoroutine(UpdateOutlineColor());
        }

        private IEnumerator UpdateOutlineColor()
        {
            while (_data != null)
            {
                // ToList takes a snapshot of the effects, so the list can change during a fade
                // without breaking this foreach; changes show on the next pass.
                if (_showItemEffects == true && _data.ActiveEffects != null)
                {
                    foreach (var setting in _data.ActiveEffects.ToList())
                    {
                        if (setting.Setting.ChangeColor == true)
                        {
                            // lerp grows by Time.deltaTime each frame, so the fade-in lasts about
                            // one second, roughly 60 frames at 60 fps.
                            var lerp = 0f;
                            _currentOutlineColor = setting.Setting.ItemColor;
                            ApplyColors();
                            while (lerp < 1f)
                            {
                                _currentOutlineAlpha = Mathf.Lerp(0f, 1f, lerp);
                                ApplyColors();
                                yield return true;
                                lerp += Time.deltaTime;
                            }

                            yield return new WaitForSeconds(1f);

                            lerp = 0f;

                            while (lerp < 1f)
                            {
                                _currentOutlineAlpha = Mathf.Lerp(1f, 0f, lerp);
                                ApplyColors();
                                lerp += Time.deltaTime;
                                yield return true;
                            }


                            yield return true;
                        }
                    }
                }

                // Yields a frame on each pass even when no effect changes color; without it the
                // while loop would never yield and the game would freeze.
                yield return true;
            }
        }

        /// <summary>
        /// The sprite renderer takes priority, and the image is used only when no sprite renderer
        /// is set; with neither set, nothing is written.
        /// </summary>
        private void ApplyColors()
        {
            if (_spriteRenderer != null)
            {
                _spriteRenderer.material.SetFloat(outlineAlpha, _currentOutlineAlpha);
                _spriteRenderer.material.SetColor(outlineColor, _currentOutlineColor);
            }
            else if (_image != null)
            {
                _image.material.SetFloat(outlineAlpha, _currentOutlineAlpha);
                _image.material.SetColor(outlineColor, _currentOutlineColor);
            }
        }
    }
}
