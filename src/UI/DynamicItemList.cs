/*
 * Shows a grid of selectable items built from arbitrary objects and handles controller or keyboard
 * navigation over them. Init and UpdateButtonVisuals take caller functions that map each object to
 * its sprite, background sprite, color and material. Elements report pointer hover and clicks back
 * through SetHoveredItem and SetSelectedItem, and each frame they read SelectedItem and
 * HoveredItem to draw themselves. Navigation runs in Update only when the mouse scheme is inactive
 * and the list is initialized, non-empty and selected.
 */
using Platforms;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UI
{
    public class DynamicItemList : SelectableUIElement
    {
        /// <summary>
        /// When true, left and right wrap through the whole list in index order. When false, they
        /// stay within the current grid row.
        /// </summary>
        public bool LoopWithLeftRight;
        
        public RectTransform ItemListParent;
        
        public GridLayoutGroup GridLayout;
        
        public DynamicItemListElement ItemPrefab;
        
        /// <summary>
        /// Navigation treats an item's index here as its position in a row-major grid with the
        /// layout's column count.
        /// </summary>
        internal List<DynamicItemListElement> Items;
        
        internal DynamicItemListElement SelectedItem;
        internal DynamicItemListElement HoveredItem;
        
        private bool _isInitialized;
        
        
        private Func<object, Sprite> _spriteFunction;
        private Func<object, Color> _backgroundFunction;


        /// <summary>
        /// Selects the UIPrimary set of Rewired actions instead of the general UI set.
        /// </summary>
        public bool UsePrimaryNavigationInputOnly;
        
        
        
        
        
        /// <summary>
        /// Destroys all existing children and builds one element per object, using the four
        /// functions in that order for each.
        /// </summary>
        public void Init<T>(List<T> elements, Func<T, Sprite> spriteFunction, Func<T, Sprite> backgroundSpriteFunction, Func<T, Color> colorFunction,  Func<T, Material> materialFunction)
        {
            ItemListParent.DestroyAllChildren();
            Items = new List<DynamicItemListElement>();
            foreach (var item in elements)
            {
                var sprite = spriteFunction(item);
                var backgroundSprite = backgroundSpriteFunction(item);
                var color = colorFunction(item);
                var material = materialFunction(item);
                AddItem(item, sprite, backgroundSprite, color, material);
            }

            // An empty elements list throws ArgumentOutOfRangeException here, because the first
            // item is always selected.
            SelectedItem = Items[0];
            _isInitialized = true;
        }
        
        public void UpdateButtonVisuals<T>(Func<T, Sprite> spriteFunction, Func<T, Sprite> backgroundSpriteFunction, Func<T, Color> colorFunction,  Func<T, Material> materialFunction)
        {
            foreach (var item in Items)
            {
                // Items whose stored object is not a T are skipped and keep their current visuals.
                if (item.Element is T t)
                {
                    var sprite = spriteFunction(t);
                    var backgroundSprite = backgroundSpriteFunction(t);
                    var color = colorFunction(t);
                    var material = materialFunction(t);
                    item.UpdateVisuals(sprite, backgroundSprite, color, material);
                }
            }
           
        }

        /// <summary>
        /// Returns null when nothing is selected or when the selected object is not a T.
        /// </summary>
        public T GetSelectedItem<T>() where T : class
        {
            if (SelectedItem)
            {
                if (SelectedItem.Element is T x)
                {
                    return x;
                }
            }

            return default;
        }

        public DynamicItemListElement AddItem<T>(T item, Sprite sprite, Sprite backgroundSprite, Color backgroundColor, Material spriteMaterial)
        {
            var element = Instantiate(ItemPrefab, ItemListParent);
            element.Init(item, sprite, backgroundSprite, backgroundColor,spriteMaterial, this);
            // Appended items take the next index and therefore the next grid position.
            Items.Add(element);
            return element;
        }
        
        protected override void Update()
        {
            base.Update();
            
            //Auto fill
            var columnAndRowCount = GridLayout.GetColumnAndRowCount();
            // Shrinks every cell by one unit per frame while the layout reports more than two
            // rows. For example, 100x100 cells that produce three rows become 99x99 on the next
            // frame, and shrinking continues until only two rows remain.
            if (columnAndRowCount.y > 2)
            {
                GridLayout.cellSize = new Vector2(GridLayout.cellSize.x-1, GridLayout.cellSize.y-1);
            }
            HandleNavigationInputs();
        }

        
        void HandleNavigationInputs()
        {
            if (Runtime.CurrentControlScheme == EControlScheme.Mouse)
            {
                return;
            }

            if (!_isInitialized)
            {
                return;
            }
            if (Items.Count <= 0)
            {
                return;
            }

            if (!IsSelected())
            {
                return;
            }

            if (!SelectedItem)
            {
                // Falls back to the first active item. If no item is active, SelectedItem stays
                // null and IndexOf below returns -1.
                SelectedItem = Items.FirstOrDefault(i => i.gameObject.activeInHierarchy == true); //First active item
            }
            
            // Any navigation frame clears pointer hover, so only the navigated selection stays
            // highlighted.
            HoveredItem = null;
            int index = Items.IndexOf(SelectedItem); 
            
            // Only the first Rewired player drives navigation.
            Player player = ReInput.players.GetPlayer(0);
            bool nextButton;
            bool prevButton;
            bool upButton;
            bool downButton;
        
            if (UsePrimaryNavigationInputOnly)
            {
                nextButton = player.GetButtonDown(RewiredConsts.Action.UIPrimaryRightButton);
                prevButton = player.GetButtonDown(RewiredConsts.Action.UIPrimaryLeftButton);
                upButton = player.GetButtonDown(RewiredConsts.Action.UIPrimaryUpButton);
                downButton = player.GetButtonDown(RewiredConsts.Action.UIPrimaryDownButton);
            }
            else
            {
                nextButton = player.GetButtonDown(RewiredConsts.Action.UIRightButton);
                prevButton = player.GetButtonDown(RewiredConsts.Action.UILeftButton);
                upButton = player.GetButtonDown(RewiredConsts.Action.UIUpButton);
                downButton = player.GetButtonDown(RewiredConsts.Action.UIDownButton);
            }
      
            
        
            var columnAndRowCount = GridLayout.GetColumnAndRowCount();
            int rowCount = columnAndRowCount.y;
            int columnCount = columnAndRowCount.x;


            // Only one direction is handled per frame. Next takes priority over previous, and both
            // return before the vertical checks run.
            if (nextButton)
            {
                int desiredIndex = index;
                if (LoopWithLeftRight)
                {
                    desiredIndex = index + 1;
                    if (desiredIndex >= Items.Count)
                    {
                        desiredIndex = 0;
                    }
                }
                else
                {
                    // Without wrapping, a step that would leave the row is cancelled. With 4
                    // columns, moving right from index 3 (row 0) to index 4 (row 1) keeps the
                    // selection at 3. Min also stops the step at the last item.
                    desiredIndex = Mathf.Min(Items.Count - 1, index+1);
                    int row = Mathf.FloorToInt(index / (float)columnCount);
                    int desiredRow = Mathf.FloorToInt(desiredIndex / (float)columnCount);

                    if (row != desiredRow)
                    {
                        desiredIndex = index;
                    }
                }
                SelectedItem = Items[desiredIndex];
                return;
            }
            
            if (prevButton)
            {
                int desiredIndex = index;
                if (LoopWithLeftRight)
                {
                    desiredIndex = index - 1;
                    if (desiredIndex < 0)
                    {
                        desiredIndex = Items.Count - 1;
                    }
                }
                else
                {
                    // Same row check going left. With 4 columns, moving left from index 4 to index
                    // 3 crosses into row 0, so the selection stays at 4.
                    desiredIndex = Mathf.Max(0, index-1);
                    int row = Mathf.FloorToInt(index / (float)columnCount);
                    int desiredRow = Mathf.FloorToInt(desiredIndex / (float)columnCount);

                    if (row != desiredRow)
                    {
                        desiredIndex = index;
                    }
                }

                SelectedItem = Items[desiredIndex];
                return;
            }
            
            if (downButton)
            {
                // Down jumps one full row. With 4 columns, index 5 moves to 9 only if that row
                // exists and 9 is below Items.Count; otherwise the selection stays put.
                int desiredIndex = index + columnCount;
                int desiredRow = Mathf.FloorToInt(desiredIndex / (float)columnCount);
                if (desiredRow <= rowCount - 1 && desiredIndex < Items.Count)
                {
                    SelectedItem = Items[desiredIndex];
                }
            }
            else if (upButton)
            {
                // On the top row, desiredIndex is negative, so pressing up changes nothing.
                int desiredIndex = index - columnCount;
                int desiredRow = Mathf.FloorToInt(desiredIndex / (float)columnCount);
                if (desiredRow >= 0 && desiredIndex >= 0)
                {
                    SelectedItem = Items[desiredIndex];
                }
            }


        }

        /// <summary>
        /// Called by an element when it is clicked with the pointer.
        /// </summary>
        public void SetSelectedItem(DynamicItemListElement element)
        {
            SelectedItem = element;
        }

        /// <summary>
        /// Called by elements on pointer enter with themselves and on pointer exit with null.
        /// </summary>
        public void SetHoveredItem(DynamicItemListElement element)
        {
            HoveredItem = element;
        }
    }
}
