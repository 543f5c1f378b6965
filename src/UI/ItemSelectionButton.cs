/*
 * Drives one slot that holds a single chosen item, opened with ItemSelectionPopup and cleared with
 * a rewired action. Init stores the popup, the item list to offer and the starting item, hides the
 * hover and select extras, and draws the slot. Each frame Update reads player 0's actions while
 * the slot is selected: ClearAction empties the slot, ChoseItemAction starts WaitForSelection, and
 * a click on the slot does the same. WaitForSelection runs the popup to the end and takes its
 * result unless the popup was closed. UpdateItem redraws the image and label from _selectedItem
 * after every change.
 */
using Gameplay.Items.Data;
using Rewired;
using RewiredConsts;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Navigation = UnityEngine.UI.Navigation;
using Platforms;

namespace UI
{
    public class ItemSelectionButton : SelectableUIElement, IPointerClickHandler
    {
        /// <summary>
        /// Rewired action id read from player 0 when the slot is selected, to open the popup.
        /// </summary>
        [ActionIdProperty(typeof(Action))]
        public int ChoseItemAction = 6;

        /// <summary>
        /// Rewired action id read from player 0 when the slot is selected, to empty the slot.
        /// </summary>
        [ActionIdProperty(typeof(Action))]
        public int ClearAction = 6;

        public List<GameObject> ShowOnHover;

        public Image Image;
        public Image EmptyImage;

        public TextMeshProUGUI NameLabel;
        public ExposedButton ShowDetailsButton;

        public Color TextHighlightColor;

        /// <summary>
        /// Item now held by the slot, read by screens that gather the choices.
        /// </summary>
        internal PickupItemData SelectedItem => _selectedItem;
        private PickupItemData _selectedItem;
        private ItemSelectionPopup _popup;
        private List<PickupItemData> _allItems;
        private bool _isHovered;

        public void Init(ItemSelectionPopup popup, List<PickupItemData> list, PickupItemData item)
        {
            _selectedItem = item;
            _allItems = list;
            _popup = popup;
            // Update sets this again every frame from _selectedItem.
            EmptyImage.gameObject.SetActive(item != null);

            _isHovered = false;

            if (ShowOnSelect != null)
            {
                foreach (GameObject element in ShowOnSelect)
                {
                    element.SetActive(false);
                }
            }
            if (ShowOnHover != null)
            {
                foreach (GameObject element in ShowOnHover)
                {
                    element.SetActive(false);
                }
            }

            ShowDetailsButton.gameObject.SetActive(false);

            UpdateItem();
        }

        /// <summary>
        /// Reads no input in edit mode; at runtime it keeps the hover extras and empty-slot image
        /// in step with the state, and ignores clear and choose input while the popup is open.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (!Application.isPlaying)
            {
                return;
            }

            if (ShowOnHover != null)
            {
                foreach (GameObject element in ShowOnHover)
                {
                    element.SetActive(_isHovered);
                }
            }

            EmptyImage.gameObject.SetActive(_selectedItem == null);

            Player player = ReInput.players.GetPlayer(0);
            // Uses button release, and only with the popup closed.
            if (IsSelected() && player.GetButtonUp(ClearAction) && !_popup.IsShown())
            {
                _selectedItem = null;
                UpdateItem();
            }

            if (IsSelected() && !_popup.IsShown() && player.GetButtonUp(ChoseItemAction))
            {
                StartCoroutine(WaitForSelection());
            }

            // The details button appears only when the popup is closed and an item is held, and
            // then only if the slot is selected or the mouse scheme is in use.
            ShowDetailsButton.gameObject.SetActive(!_popup.IsShown() && _selectedItem != null && 
                (IsSelected() || Runtime.CurrentControlScheme == EControlScheme.Mouse));

            if (ShowDetailsButton.Clicked() && !Platforms.Runtime.Instance.ItemDetails.IsShown())
            {
                Platforms.Runtime.Instance.ItemDetails.Init(_selectedItem);
            }
        }

        /// <summary>
        /// Runs the popup's Show coroutine to the end, then returns focus to this slot for
        /// controller users, since the popup's list held it.
        /// </summary>
        IEnumerator WaitForSelection()
        {
            yield return _popup.Show(_allItems);
            if (Runtime.CurrentControlScheme != EControlScheme.Mouse)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }

            // Keeps the old item when the popup was closed. A choice of the popup's empty entry
            // comes back as null and so empties the slot.
            if (_selectedItem != _popup.GetSelectedItem && !_popup.HasBeenClosed)
            {
                _selectedItem = _popup.GetSelectedItem;
                UpdateItem();
            }
        }
        public void ClearItem()
        {
            _selectedItem = null;
            UpdateItem();
        }

        /// <summary>
        /// Uses one Random for both image and color, so both come from one fresh sequence. An empty
        /// slot shows the "assign paw" text in white.
        /// </summary>
        private void UpdateItem()
        {
            if (_selectedItem != null)
            {
                var rng = new System.Random();
                Image.gameObject.SetActive(true);
                Image.sprite = _selectedItem.Setting.GetImage(rng);
                Image.color = _selectedItem.Setting.GetColor(rng);
                NameLabel.text = _selectedItem.GetName();
                NameLabel.color = TextHighlightColor;
            }
            else
            {
                Image.gameObject.SetActive(false);
                Image.sprite = null;
                NameLabel.text = LocaHelper.GetTranslation("StartScene/LuckyPawScreen/AssignPaw");
                NameLabel.color = Color.white;
            }
        }
        /// <summary>
        /// A click opens the popup only when it is not already open, so a second click does not
        /// start a second coroutine.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_popup.IsShown())
            {
                StartCoroutine(WaitForSelection());
            }
        }

        /// <summary>
        /// Clears hover when disabled, since no pointer-exit may follow.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            _isHovered = false;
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
    }
}
