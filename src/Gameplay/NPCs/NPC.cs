/*
 * Drives a non-combat dungeon character. Init creates its sprite renderer, a hidden UI image that
 * receives pointer hover, an optional child static sprite and a hidden speech bubble, then starts
 * the idle animation at a random point. Each frame, Update advances the current animation, keeps
 * the speech bubble above the sprite and updates the static sprite. PlayAnimation swaps in another
 * animation and waits until HandleAnimations raises the finished flag, then switches to a given
 * loop or back to idle. Hovering shows the setting's name as a tooltip, which is hidden again on
 * pointer exit or on disable.
 */
using Gameplay.Enemies.Settings;
using static Platforms.Runtime;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using System.Collections;

namespace Gameplay.NPCs
{
    public class NPC : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        internal SpriteRenderer Renderer;
        internal Dungeon Dungeon;
        protected Image RaycastImage;
        internal NPCData Data;
        /// <summary>
        /// True while the pointer is over this NPC, so OnDisable only hides the tooltip in that
        /// case.
        /// </summary>
        private bool _isHover;
        private CharacterAnimation _currentAnimation;
        private float _animationTimer;
        private float _animationProgress;
        /// <summary>
        /// HandleAnimations sets this when the animation progress reaches 1, and PlayAnimation
        /// polls it.
        /// </summary>
        private bool _animationFinished;
        private Material _material;
        private SpeechBubbleDisplay _speechBubble;
        private Vector3 _speechBubbleOffset;
        
        internal SpriteRenderer _staticSpriteRenderer;
        private bool _showStaticSprite;

        public void Init(Dungeon dungeon, NPCData data)
        {
            _isHover = false;
            Dungeon = dungeon;
            Data = data;
            
            // With PivotOnTop the object moves up by the full height of the default sprite; a
            // sprite 2 units tall moves it up 2 units.
            if (data.Setting.PivotOnTop)
            {
                transform.localPosition += new Vector3(0f, Data.Setting.DefaultSprite.bounds.size.y); 
            }
            Renderer = gameObject.AddComponent<SpriteRenderer>();
            Renderer.sortingLayerName = "DungeonForeground";
            Renderer.sortingOrder = 0;
            Renderer.sprite = data.Setting.DefaultSprite;
            Renderer.material = Configuration.EnemyMaterial;
            
            RaycastImage = gameObject.AddComponent<Image>();
            RaycastImage.rectTransform.sizeDelta = Renderer.size;
            // A zero-duration fade to alpha 0 hides the hover image at once.
            RaycastImage.CrossFadeAlpha(0f, 0f, true);
            
            // The static sprite is a separate child object on the dungeon layer, with its own
            // sorting order and offset from the setting.
            if(Data.Setting.HasStaticSprite)
            {
                var obj = new GameObject(Data.Setting.name + "_static");
                _staticSpriteRenderer = obj.AddComponent<SpriteRenderer>();
                _staticSpriteRenderer.sortingLayerName = "DungeonForeground";
                _staticSpriteRenderer.sortingOrder = Data.Setting.StaticSpriteSortingOrder;
                _staticSpriteRenderer.sprite = Data.Setting.StaticSprite;
                _staticSpriteRenderer.material = Configuration.EnemyMaterial;
                _staticSpriteRenderer.gameObject.transform.parent = transform;
                _staticSpriteRenderer.gameObject.layer = Configuration.DungeonLayer;
                _staticSpriteRenderer.gameObject.transform.localPosition = Data.Setting.StaticSpriteOffset;
                _showStaticSprite = true;
            }
            
            // The bubble is parented under the dungeon's HealthBarParent, not under the NPC, so
            // OnDestroy has to destroy it separately.
            _speechBubble = Instantiate(dungeon.SpeechBubblePrefab, dungeon.HealthBarParent);
            _speechBubble.Init(null);
            _speechBubble.gameObject.SetActive(false);
            // The offset is half the sprite height plus 0.5, plus the setting's offset; a sprite 3
            // units tall with a zero setting offset gives 2 units up.
            _speechBubbleOffset = new Vector3(0f, Renderer.bounds.size.y / 2f + 0.5f) + data.Setting.SpeechBubbleOffset;
            
            // Cached here so HandleAnimations can pass the same material to the animation each
            // frame.
            _material = Renderer.material;
            _currentAnimation = data.Setting.IdleAnimation;
            // Starting at a random time within the idle duration keeps NPCs that share an idle
            // animation out of step.
            _animationTimer = UnityEngine.Random.Range(0f, _currentAnimation.AnimationSetting.GetDuration());
            _animationProgress = 0f;
        }

        /// <summary>
        /// The offset is recomputed every frame from the current sprite bounds, and the bubble is
        /// anchored at the vertical centre of the bounds, not at the pivot.
        /// </summary>
        private void UpdateSpeechBubblePosition()
        {
            _speechBubbleOffset = new Vector3(0f, Renderer.bounds.size.y / 2f + 0.5f) + Data.Setting.SpeechBubbleOffset;
            var pos = transform.position;
            pos.y = Renderer.bounds.center.y;
            pos += _speechBubbleOffset;
            _speechBubble.transform.position = pos;
        }
        public void ShowSpeechBubble(Sprite content)
        {
            _speechBubble.Init(content);
            _speechBubble.gameObject.SetActive(true);
        }

        protected void Update()
        {
            HandleAnimations();
            UpdateSpeechBubblePosition();
            
            if (_staticSpriteRenderer != null)
            {
                _staticSpriteRenderer.enabled = _showStaticSprite;
                // The offset is reapplied every frame, so the static sprite keeps the configured
                // position relative to the NPC.
                _staticSpriteRenderer.gameObject.transform.localPosition = Data.Setting.StaticSpriteOffset;
            }
        }

        public void ShowStaticSprite(bool show)
        {
            _showStaticSprite = show;
        }

        /// <summary>
        /// The animation is sampled before the timer advances; when progress reaches 1 the timer
        /// resets to 0, so the current animation loops, and the finished flag is raised.
        /// </summary>
        public void HandleAnimations()
        {
            _animationProgress = _currentAnimation.UpdateAnimation(_animationTimer, _material, Renderer, Data.Setting.DefaultSprite,false);
            _animationTimer += Time.deltaTime;
            if (_animationProgress >= 1f)
            {
                _animationTimer = 0f;
                _animationFinished = true;
            }
        }
        /// <summary>
        /// Waits at least one frame. After the animation finishes, nextLoop plays if it is given,
        /// otherwise the idle animation plays.
        /// </summary>
        public IEnumerator PlayAnimation(CharacterAnimation anim, CharacterAnimation nextLoop = null)
        {
            
            _currentAnimation = anim;
            _animationTimer = 0f;
            _animationFinished = false;
            while (!_animationFinished)
            {
                yield return true;
            }
            _animationTimer = 0;
            if (nextLoop != null)
            {
                _currentAnimation = nextLoop;
            }
            else
            {
                _currentAnimation = Data.Setting.IdleAnimation;
            }
        }

        protected void OnDestroy()
        {
            if (_speechBubble != null)
            {
                Destroy(_speechBubble.gameObject);
            }
        }

        protected void OnDisable()
        {
            if (_isHover)
            {
                Instance.MouseToolTip.Hide();
            }
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            var title = Data.Setting.Name.ToString();
            // An empty name shows no tooltip, but the hover flag is still set, so exit and disable
            // still call Hide.
            if (!string.IsNullOrEmpty(title))
            {
                Instance.MouseToolTip.Show(title, "");
            }
            _isHover = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Instance.MouseToolTip.Hide();
            _isHover = false;
        }
    }
}
