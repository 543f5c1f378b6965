/*
 * Toggle button for a choice list. A click picks it if the Init callback allows, or unpicks it,
 * and the matching single- or multi-select indicator is shown every frame. It also scales up
 * slightly while hovered or selected.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public class ChoiceButton : ExposedButton
    {
        public GameObject MultiSelectGameObject;
        public GameObject SingleSelectGameObject;

        internal bool IsPicked;

        private bool _wasScaledUp;
        private bool _multiSelect;
        private Func<ChoiceButton, bool> _canSelectFunction;

        /// <summary>
        /// Must run before the first click, since the callback is invoked without a null check.
        /// </summary>
        public void Init(bool multiSelect, Func<ChoiceButton, bool> canSelect)
        {
            _multiSelect = multiSelect;
            _wasScaledUp = false;
            _canSelectFunction = canSelect;
        }

        protected override void Update()
        {
            base.Update();
            if (!Application.isPlaying)
            {
                return;
            }

            if (Clicked())
            {
                if (!IsPicked)
                {
                    // Only picking is gated by the callback; unpicking is always allowed.
                    if(_canSelectFunction(this))
                    {
                        IsPicked = true;
                    }
                }
                else
                {
                    IsPicked = false;
                }
            }

            if (_multiSelect)
            {
                SingleSelectGameObject.SetActive(false);
                MultiSelectGameObject.SetActive(IsPicked);
            }
            else
            {
                SingleSelectGameObject.SetActive(IsPicked);
                MultiSelectGameObject.SetActive(false);
            }

            // The flag makes each tween start once per state change instead of every frame.
            if (!_wasScaledUp && (IsHovered || IsSelected()))
            {
                // Grows to 1.05 over 0.1 s and shrinks back over 0.2 s.
                transform.DOScale(new Vector3(1.05f, 1.05f, 1f), 0.1f);
                _wasScaledUp = true;
                return;
            }

            if (_wasScaledUp && !IsHovered && !IsSelected())
            {
                transform.DOScale(new Vector3(1, 1f, 1f), 0.2f);
                _wasScaledUp = false;
                return;
            }
        }
    }
}
