/*
 * Extends a selectable UI element into a button that reports clicks from three sources: left
 * pointer clicks, UI submit events, and a Rewired input action read from player 0. Each frame,
 * Update first refreshes the visuals (hover objects, background and foreground colors, controller
 * glyph) and then samples the input action into a flag. Callers poll Clicked, which merges the
 * click, submit and action flags, plays a click sound and by default clears them, so an event is
 * consumed by the first caller that asks. Toggle state is shared across the ToggleGroup list:
 * turning one button on turns the others off.
 */
using System.Collections.Generic;
using Gameplay;
using Platforms;
using Platforms.Audio;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class ExposedButton : SelectableUIElement, ISubmitHandler, IPointerClickHandler
    {
        /// <summary>
        /// Sentinel for InputAction meaning no bound action. When InputAction equals it, every
        /// input check is skipped and the controller glyph is hidden.
        /// </summary>
        private const int NoActionId = 6;

        [ActionIdProperty(typeof(RewiredConsts.Action))]
        public int InputAction = NoActionId;

        /// <summary>
        /// Each of these objects is set active while hovered and inactive otherwise, every frame.
        /// </summary>
        public List<GameObject> ShowOnHover;
        public List<Graphic> ColorOnHover;
        /// <summary>
        /// The visuals pass writes BackgroundImage.color only when this is true, so BackgroundImage
        /// must be assigned whenever it is set.
        /// </summary>
        public bool ChangeBackgroundColor;
        public Image BackgroundImage;
        /// <summary>
        /// When true, the serialized colors below are used; otherwise every color comes from the
        /// runtime configuration's UIColors palette.
        /// </summary>
        public bool CustomColors;
        public Color BackgroundColor;
        public Color BackgroundColorToggled;
        public Color BackgroundColorDisabled;
        
        public Color ForegroundColor;
        public Color ForegroundColorHover;
        public Color ForegroundColorDisabled;

        public bool HasCustomSoundEffect;
        public SoundEffectSetting ClickSound;

        public bool CanBeToggled;

        /// <summary>
        /// Buttons switched off when this one is toggled on. The list may include this button,
        /// which is skipped.
        /// </summary>
        public List<ExposedButton> ToggleGroup;
        public bool IsToggled => _isToggled;

        public bool IsHovered => _isHovered;
        
        /// <summary>
        /// When set, the action counts only while NavigationLayer.CurrentLayer is Layer; a null
        /// current layer blocks it too.
        /// </summary>
        public bool OnlyTriggerActionIfLayerActive;
        public NavigationLayer Layer;
        /// <summary>
        /// Used only when TriggerOnHold is false, and picks the button-down edge instead of the
        /// default button-up edge.
        /// </summary>
        public bool TriggerOnButtonDown;
        /// <summary>
        /// Takes precedence over TriggerOnButtonDown: the action fires only after the input has
        /// been held for ButtonHoldTime seconds.
        /// </summary>
        public bool TriggerOnHold;
        public bool ActionTriggered => _actionTriggered;

        public bool AlwaysShowGlyph;
        public bool OnlyShowIfObjectSelected;
        public SelectableUIElement ObjectToCheck;
        public Image ControllerGlyphImage;
        public Image HoldTimerFillImage;
        
        private bool _actionTriggered;
        /// <summary>
        /// Set on enable when the action button is already held. Only the edge-triggered path
        /// consumes it, swallowing the first edge after enable.
        /// </summary>
        private bool _ignoreFirstAction;
        private bool _isHovered;
        private bool _clicked;
        private bool _pressed;
        private bool _isToggled;
        private bool _submit;
        /// <summary>
        /// Unscaled seconds the action has been held. It drives the fill image and the glyph's hold
        /// state, and is reset whenever a hold ends or the edge path runs.
        /// </summary>
        private float _holdTimer;

        /// <summary>
        /// With 0.75, a hold of 0.375 s gives a fill amount of 0.5.
        /// </summary>
        private const float ButtonHoldTime = 0.75f;

        private double _enableTime;

        protected override void Awake()
        {
            
        }

        /// <summary>
        /// Visuals run before the action sample, so the glyph's hold state reads the hold timer
        /// from the previous frame.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (Application.isPlaying)
            {
                UpdateButtonVisuals();
                _actionTriggered = CheckIfActionTriggered();
            }
        }

        /// <summary>
        /// Recomputes every visual from the current state. OnEnable also calls it, so the first
        /// frame already shows the reset state.
        /// </summary>
        private void UpdateButtonVisuals()
        {
            if (ShowOnHover != null)
            {
                foreach (var item in ShowOnHover)
                {
                    item.SetActive(_isHovered);
                }
            }
            
            if (ChangeBackgroundColor && Platforms.Runtime.Configuration != null)
            {
                Color background = CustomColors ? BackgroundColor : Runtime.Configuration.UIColors.GetColor(UI.Colors.EColorType.ButtonBackgroundColor);
                Color backgroundToggled = CustomColors ? BackgroundColorToggled : Runtime.Configuration.UIColors.GetColor(UI.Colors.EColorType.ButtonBackgroundToggledColor);
                Color backgroundDisabled = CustomColors ? BackgroundColorDisabled : Runtime.Configuration.UIColors.GetColor(UI.Colors.EColorType.ButtonBackgroundDisabledColor);

                if (!interactable)
                {
                    background = backgroundDisabled;
                }

                // Applied after the disabled color, so a disabled but toggled button shows the
                // toggled color.
                if (CanBeToggled && IsToggled)
                {
                    background = backgroundToggled;
                }

                BackgroundImage.color = background;
            }

            if (HoldTimerFillImage != null)
            {
                HoldTimerFillImage.gameObject.SetActive(TriggerOnHold);
            }
            
            if (ColorOnHover != null && Platforms.Runtime.Configuration != null)
            {
                Color foreground = CustomColors ? ForegroundColor : Runtime.Configuration.UIColors.GetColor(UI.Colors.EColorType.ButtonForegroundColor);
                Color foregroundHover = CustomColors ? ForegroundColorHover : Runtime.Configuration.UIColors.GetColor(UI.Colors.EColorType.ButtonHoverColor);
                Color foregroundDisabled = CustomColors ? ForegroundColorDisabled : Runtime.Configuration.UIColors.GetColor(UI.Colors.EColorType.ButtonDisabledColor);

                Color currentColor = foreground;
                
                if (_isHovered)
                {
                    currentColor = foregroundHover;
                }

                // Applied after hover, so a disabled button never shows the hover color.
                if (!interactable)
                {
                    currentColor = foregroundDisabled;
                }

                foreach (var graphic in ColorOnHover)
                {
                    graphic.color = currentColor;
                }
            }

            if (ControllerGlyphImage != null && Platforms.Runtime.Instance != null)
            {
                if (InputAction != NoActionId)
                {
                    bool shouldShow = true;
                    if (OnlyShowIfObjectSelected)
                    {
                        // The glyph shows only while ObjectToCheck is selected; a missing
                        // ObjectToCheck hides it.
                        shouldShow = ObjectToCheck != null && ObjectToCheck.IsSelected();
                    }
                    // The flag is true when AlwaysShowGlyph is set or a hold is in progress.
                    Sprite sprite = Runtime.Instance.GetButtonGlyph(InputAction, AlwaysShowGlyph || (TriggerOnHold && _holdTimer > 0));
                    // A null sprite from GetButtonGlyph hides the glyph object.
                    ControllerGlyphImage.gameObject.SetActive(sprite != null && shouldShow);
                    ControllerGlyphImage.sprite = sprite;
                }
                else
                {
                    ControllerGlyphImage.gameObject.SetActive(false);
                }
            }
        }

        private bool CheckIfActionTriggered()
        {
            // Resetting the fill first means every early return leaves the hold indicator empty
            // for this frame.
            if (HoldTimerFillImage != null)
            {
                HoldTimerFillImage.fillAmount = 0;
            }

            if (IsInteractable())
            {
                if (OnlyTriggerActionIfLayerActive)
                {
                    if (NavigationLayer.CurrentLayer == null || NavigationLayer.CurrentLayer != Layer)
                    {
                        return false;
                    }    
                }

                if (InputAction != NoActionId && Application.isPlaying)
                {
                    Player player = ReInput.players.GetPlayer(0);
                    bool triggered = false;

                    if (TriggerOnHold)
                    {
                        if (player.GetButton(InputAction))
                        {
                            // Unscaled time keeps holds progressing while Time.timeScale is zero.
                            _holdTimer += Time.unscaledDeltaTime;
                            if (HoldTimerFillImage != null)
                            {
                                // The fill rises linearly from 0 to 1: at _holdTimer 0.75 it
                                // reaches 1.
                                HoldTimerFillImage.fillAmount = 1 / ButtonHoldTime * _holdTimer;
                            }
                            if (_holdTimer >= ButtonHoldTime)
                            {
                                // The reset on firing means a continued hold starts over and fires
                                // again after each further 0.75 s.
                                _holdTimer = 0f;
                                return true;
                            }
                        }
                        else
                        {
                            if(_holdTimer >= ButtonHoldTime)
                            {
                                _holdTimer = 0f;
                                return true;
                            }

                            // Releasing before ButtonHoldTime discards the progress without
                            // firing.
                            _holdTimer = 0f;
                        }
                    }
                    else
                    {
                        // Clearing the timer keeps the glyph's hold state off in edge mode.
                        _holdTimer = 0f;
                        if (TriggerOnButtonDown)
                        {
                            triggered = player.GetButtonDown(InputAction);
                        }
                        else
                        {
                            triggered = player.GetButtonUp(InputAction);
                        }

                        if (triggered)
                        {
                            // In button-up mode the swallowed edge is the release of the press
                            // that was already held at enable.
                            if (_ignoreFirstAction)
                            {
                                _ignoreFirstAction = false;
                                return false;
                            }
                            return true;
                        }   
                    }    
                }
            }

            return false;
        }

        /// <summary>
        /// Reports whether the action button is held right now, using the same interactable,
        /// sentinel and play-mode guards as the trigger check.
        /// </summary>
        private bool ShouldIgnoreFirstAction()
        {
            
            if (IsInteractable() && InputAction != NoActionId && Application.isPlaying)
            {
                Player player = ReInput.players. GetPlayer(0);
                if (player.GetButton(InputAction))
                {
                    return true;
                } 
            }
            return false;
        }

        /// <summary>
        /// Clears every flag so input from before a disable is not reported after re-enable. The
        /// toggle state is cleared as well.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            _clicked = false;
            _submit = false;
            _isHovered = false;
            _pressed = false;
            _actionTriggered = false;
            _isToggled = false;
            _ignoreFirstAction = ShouldIgnoreFirstAction();
            _holdTimer = 0f;
            _enableTime = Time.realtimeSinceStartupAsDouble;
            UpdateButtonVisuals();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _clicked = false;
            _submit = false;
            _actionTriggered = false;
            _isHovered = false;
            _pressed = false;
            _isToggled = false;
            _holdTimer = 0f;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            _isHovered = true;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            _isHovered = false;
        }

        /// <summary>
        /// Only records the submit; Clicked reports and consumes it.
        /// </summary>
        public void OnSubmit(BaseEventData eventData)
        {
            if (!interactable)
            {
                return;
            }
            _submit = true;
        }

        /// <summary>
        /// Only left clicks count. A click also toggles the button on, which switches off the rest
        /// of its group.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }
            
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            _clicked = true;
            Selected = false;
            Toggle(true);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            // Stays true until pointer up and is reported by Pressed.
            _pressed = true;
            Selected = false;
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            _pressed = false;
            Selected = false;
        }

        public void Toggle() => Toggle(!_isToggled);

        /// <summary>
        /// Passing updateGroup false stops recursion, because group members are switched off
        /// without touching their own groups. Turning a button off never changes the group.
        /// </summary>
        public void Toggle(bool toggle, bool updateGroup = true)
        {
            _isToggled = toggle;
            if (toggle && updateGroup)
            {
                foreach (var groupElement in ToggleGroup)
                {
                    if (groupElement != this)
                    {
                        groupElement.Toggle(false, false);
                    }
                }
            }
        }
        
        /// <summary>
        /// With useEvent false, the flags persist, so a later call still sees them. With
        /// checkAction false, the action flag is neither counted nor cleared. The sound plays only
        /// when the event is consumed and the result is true. _actionTriggered is recomputed on
        /// every Update anyway.
        /// </summary>
        public bool Clicked(bool useEvent = true, bool checkAction = true)
        {
            bool ret = _submit || _clicked || (_actionTriggered && checkAction);
            if (useEvent)
            {
                if (ret)
                {
                    if (HasCustomSoundEffect)
                    {
                        AudioSystem.PlaySoundEffect(ClickSound, Vector3.zero);
                    }
                    else
                    {
                        AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.ClickSound, Vector3.zero);
                    }
                }
                
                _clicked = false;
                _submit = false;
                if (checkAction)
                {
                    _actionTriggered = false;    
                }
                
            }
            
            return ret;
        }

        /// <summary>
        /// True while the pointer is held down or the action fired this frame. Nothing is cleared.
        /// </summary>
        public bool Pressed()
        {
            return _pressed || _actionTriggered;
        }
    }
}
