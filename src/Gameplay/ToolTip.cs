/*
 * Shows a tooltip panel for either an item or a plain title and text. It fades in after a short
 * delay and hides at once. Each Show records the time of the change and sets _changed. Update
 * applies the alpha once AppearTimer has passed, lets the panel block raycasts only while shown,
 * and, when DynamicPosition is set, places it beside the cursor on the side facing the screen
 * centre. The width and title colour captured in Awake are restored whenever a Show call needs the
 * default layout.
 */
using DG.Tweening;
using Gameplay.Items.Data;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace Gameplay
{
    public class ToolTip : MonoBehaviour
    {
        public bool DynamicPosition;
        public RectTransform ToolTipRoot;
        public ItemPropertyListDisplay ItemProperties;
        public ContentSizeFitter SizeFitter;
        public CanvasGroup Canvas;
        public TextMeshProUGUI Title;
        public TextMeshProUGUI Text;
        
        public float FadeTime = 0.5f;
        public float AppearTimer = 0.1f;
        
        private bool _show;
        private double _changeTime;
        private bool _changed;
        private float _originalWidth;
        private Color _originalTitleColor;
        
        /// <summary>
        /// Starts hidden and records the designed width and title colour that later Show calls
        /// restore.
        /// </summary>
        public void Awake()
        {
            _show = false;
            Canvas.alpha = 0;

            if (ToolTipRoot != null)
            {
                _originalWidth = ToolTipRoot.sizeDelta.x;
            }

            _originalTitleColor = Title.color;
        }

        public void Show(PickupItemData item, int count = 1)
        {
            // A perk's stack count replaces a smaller count, so a perk with PerkCount 3 shows its
            // name followed by x3. A count of 1 adds no suffix.
            count = Mathf.Max(count, item.PerkCount);
            
            string title = item.GetName() + (count > 1 ? " x" + count : "");
            string text = item.GetDescription();
            
            _show = true;

            Text.text = text;
            Title.text = title;

            _changeTime = Time.realtimeSinceStartupAsDouble;
            _changed = true;
            ItemProperties.gameObject.SetActive(true);
            ItemProperties.Init(item);

            // Item tooltips always use the fixed default width, which undoes a dynamic width left
            // by a text-only Show.
            if (SizeFitter != null)
            {
                SizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            }
            
            //Resize Widget to default
            if (ToolTipRoot != null)
            {
                Vector2 sizeDelta = ToolTipRoot.sizeDelta;
                sizeDelta.x = _originalWidth;
                ToolTipRoot.sizeDelta = sizeDelta;
            }
            
            Title.color = item.GetTextColor();
        }
        
        public void Show(string title, string text, bool dynamicWidth = false)
        {
            _show = true;

            Text.text = text;
            Title.text = title;

            _changeTime = Time.realtimeSinceStartupAsDouble;
            _changed = true;
            ItemProperties.gameObject.SetActive(false);

            if (SizeFitter != null)
            {
                // With dynamicWidth the panel sizes to its preferred width. Otherwise its width is
                // reset to the value captured in Awake.
                SizeFitter.horizontalFit = dynamicWidth ? ContentSizeFitter.FitMode.PreferredSize : ContentSizeFitter.FitMode.Unconstrained;

                if (!dynamicWidth && ToolTipRoot != null)
                {
                    //Resize Widget to default
                    Vector2 sizeDelta = ToolTipRoot.sizeDelta;
                    sizeDelta.x = _originalWidth;
                    ToolTipRoot.sizeDelta = sizeDelta;
                }
            }

            // A title-only tooltip is drawn in white. When there is body text, the designed title
            // colour returns.
            if (string.IsNullOrEmpty(text))
            {
                Title.color = Color.white;
            }
            else
            {
                Title.color = _originalTitleColor;
            }
        }

        public void Hide()
        {
            // The guard keeps repeated Hide calls from moving the change time.
            if (_show)
            {
                _show = false;
                _changeTime = Time.realtimeSinceStartupAsDouble;
                _changed = true;    
            }
        }

        public bool IsShown()
        {
            return _show;
        }

        public void Update()
        {
            // This branch runs once a pending show has waited AppearTimer, and on every frame
            // while the panel is hidden, so hiding snaps the alpha to 0 without a fade.
            if ((_changed && _show && Time.realtimeSinceStartupAsDouble - _changeTime >= AppearTimer) || !_show)
            {
                // While the game is paused with timeScale 0, the alpha is set directly, because a
                // default DOTween fade runs on scaled time and would not advance.
                if (Time.timeScale == 0 || !_show)
                {
                    Canvas.alpha = _show ? 1 : 0;
                }
                else
                {
                    Canvas.DOFade(_show ? 1:0, FadeTime);
                }

                _changed = false;
            }

            Canvas.blocksRaycasts = _show;

            if (DynamicPosition)
            {
                // Screen y grows upward, so up is true in the lower half of the screen, and the
                // panel then grows upward from the cursor. left makes it grow to the right.
                // Together they keep the panel toward the screen centre.
                bool left = Input.mousePosition.x < Screen.width * 0.5f;
                bool up = Input.mousePosition.y < Screen.height * 0.5f;

                Vector2 position = Input.mousePosition;
                Vector2 offset;
                if (up && left)
                {
                    offset = new Vector2(1, 1);
                    ToolTipRoot.pivot = new Vector2(0,0);
                }
                else if (up)
                {
                    offset = new Vector2(-1, 1);
                    ToolTipRoot.pivot = new Vector2(1,0);
                }
                else if (left)
                {
                    offset = new Vector2(15, -1);
                    ToolTipRoot.pivot = new Vector2(0,1);
                }
                else
                {
                    offset = new Vector2(-1, -1);
                    ToolTipRoot.pivot = new Vector2(1,1);
                }

                ToolTipRoot.anchoredPosition = Vector2.zero;
                
                // Offsets are designed for a screen height of 1080 pixels. At 2160 the (15,-1)
                // offset becomes (30,-2).
                float scale = Screen.height / 1080f;

                float x = offset.x * scale;
                float y = offset.y * scale;

                position += new Vector2(x, y);
                ToolTipRoot.transform.position = position;

                
            }
        }
    }
}
