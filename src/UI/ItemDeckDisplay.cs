/*
 * Shows a list of item data as a paged grid of ItemDisplay cells, merging similar items into one
 * cell with a count unless DisableGrouping is set. Init, or InitCoroutine which spreads the work
 * across frames, rebuilds the grid. ItemDetails maps each cell to the data objects it stands for,
 * and ShowPage activates only the cells on the current page. Update turns page-button clicks into
 * page changes and reapplies ShowPage every frame once Items exists. While IsSelected is set under
 * a non-mouse scheme, HandleNavigationInputs moves the hover through the shared
 * ItemSelectionGroup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Plugins.Core.PathCore;
using Gameplay;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Items.Data;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Platforms;
using Rewired;
using Utils;
using Random = System.Random;

namespace UI
{
  public class ItemDeckDisplay : MonoBehaviour
  {
    public RectTransform ItemListParent;
    public ItemDisplay ItemPrefab;
    public GameObject SelectionBorder;

    public ExposedButton NextPageButton;
    public ExposedButton PreviousPageButton;
    
    public int ItemsPerPage;
    public int ItemsPerRow;
    public bool GreyOutLockedItems;
    public bool AllowSelectionWithController;
    internal bool DisableGrouping;
    public bool ShowMouseTooltip;

    public ToolTip ToolTip;

    public ItemSelectionGroup SelectionGroup;
    
    internal bool IsSelected;

    /// <summary>
    /// Handed to each new cell to decide whether it can be selected, so it is stored before any
    /// items are added.
    /// </summary>
    internal Func<PickupItemData, bool> Filter;

    internal List<ItemDisplay> Items;
    /// <summary>
    /// Each cell in Items has an entry here; AddItem and RemoveItem grow and shrink the list
    /// alongside the cell's Count.
    /// </summary>
    internal Dictionary<ItemDisplay, List<PickupItemData>> ItemDetails;

    private int _currentPage;
    private bool _isInitialized;
    private int _numberOfPages;

    /// <summary>
    /// Lets controller navigation return to the last cell hovered in this deck after hover has
    /// moved to another list.
    /// </summary>
    private ItemDisplay _lastHoveredItem;
    
    public void Init(List<PickupItemData> items, Func<PickupItemData, bool> filter = null, PickupItemData selectedItem = null, PickupItemData hoveredItem = null)
    {
      Filter = filter;
      if (SelectionGroup != null)
      {
        SelectionGroup.SetSelectedItem(null);  
      }
      _lastHoveredItem = null;
      ItemListParent.DestroyAllChildren();
      Items = new List<ItemDisplay>();
      ItemDetails = new Dictionary<ItemDisplay, List<PickupItemData>>();
      foreach (var data in items)
      {
        var newItem = AddItem(data);
        // Matching is by reference, so when the data merges into an existing cell, that shared
        // cell becomes the selected or hovered one.
        if (data == selectedItem)
        {
          SelectionGroup.SetSelectedItem(newItem);
        }
        if (data == hoveredItem)
        {
          SelectionGroup.SetHoveredItem(newItem);
        }
      }

      ShowPage(0);
      _isInitialized = true;
    }
    
    public IEnumerator InitCoroutine(List<PickupItemData> items, Func<PickupItemData, bool> filter = null)
    {
      Filter = filter;
      if (SelectionGroup != null)
      {
        SelectionGroup.SetSelectedItem(null);  
      }
      ItemListParent.DestroyAllChildren();
      Items = new List<ItemDisplay>();
      ItemDetails = new Dictionary<ItemDisplay, List<PickupItemData>>();
      var count = 0;
      foreach (var data in items)
      {
        var _ = AddItem(data);
        // Yields after every tenth item so large lists build over several frames; for example, 25
        // items yield twice.
        if (++count >= 10)
        {
          count = 0;
          yield return true;
        }
      }
      ShowPage(0);
      _isInitialized = true;
    }

    public void ShowPage(int pageNumber)
    {
      // There is at least one page even with no items. For example, 25 items at 10 per page give
      // CeilToInt(2.5) = 3 pages, indexes 0 to 2, and the requested page is clamped into that
      // range.
      _numberOfPages = Mathf.Max(1, Mathf.CeilToInt((float)Items.Count / ItemsPerPage));
      _currentPage = pageNumber;
      _currentPage = Mathf.Min(_numberOfPages - 1, _currentPage);
      _currentPage = Mathf.Max(0, _currentPage);
      
      var currentPage = 0;
      var currentRow = 0;
      
      // Cells are assigned to pages in list order, ItemsPerPage at a time, and only the current
      // page's cells stay active.
      foreach (var item in Items)
      {
        item.gameObject.SetActive(currentPage == _currentPage);
        currentRow++;
        if (currentRow >= ItemsPerPage)
        {
          currentRow = 0;
          currentPage++;
        }
      }
      
      // The previous and next buttons show only when an earlier or later page exists relative to
      // the requested page number.
      PreviousPageButton.gameObject.SetActive(pageNumber > 0);
      NextPageButton.gameObject.SetActive(pageNumber < _numberOfPages - 1);
    }
    
    public void Update()
    {
      // The mouse scheme drops controller focus, so navigation and the selection border stop.
      if (Runtime.CurrentControlScheme == EControlScheme.Mouse)
      {
        IsSelected = false;
      }
      if (IsSelected)
      {
        HandleNavigationInputs();
      }

      // The buttons only shift _currentPage; the ShowPage call below clamps it, so clicking past
      // either end changes nothing.
      if (NextPageButton.Clicked())
      {
        _currentPage++;
      }
      if (PreviousPageButton.Clicked())
      {
        _currentPage--;
      }
      if (Items != null)
      {
        ShowPage(_currentPage);
      }

      if (SelectionBorder != null)
      {
        SelectionBorder.SetActive(IsSelected);
      }

      if (SelectionGroup != null && SelectionGroup.HoveredItem != null)
      {
        _lastHoveredItem = SelectionGroup.HoveredItem;
      }
    }

    private void HandleNavigationInputs()
    {
      if (Runtime.CurrentControlScheme == EControlScheme.Mouse)
      {
        return;
      }
      if (Runtime.Instance.ItemDetails.IsShown())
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
      var hoveredItem = SelectionGroup.HoveredItem;
      // If nothing is hovered or the hovered cell belongs to another list, focus returns to this
      // deck's last hovered cell if it still exists, otherwise to the first visible cell.
      if (hoveredItem == null || hoveredItem.transform.parent != ItemListParent)
      {
        if (_lastHoveredItem != null && Items.Contains(_lastHoveredItem))
        {
          hoveredItem = _lastHoveredItem;
          SelectionGroup.SetHoveredItem(_lastHoveredItem);
        }
        else
        {
          hoveredItem = Items.FirstOrDefault(i => i.gameObject.activeInHierarchy);
          SelectionGroup.SetHoveredItem(hoveredItem);
        }
      }
      var currentItem = Items.IndexOf(hoveredItem);
      
      var player = ReInput.players.GetPlayer(0);
      var wasMoveUp = player.GetButtonDown(RewiredConsts.Action.UIUpButton);
      var wasMoveDown = player.GetButtonDown(RewiredConsts.Action.UIDownButton);
      var wasMoveLeft = player.GetButtonDown(RewiredConsts.Action.UILeftButton);
      var wasMoveRight = player.GetButtonDown(RewiredConsts.Action.UIRightButton);
      
      if (AllowSelectionWithController && player.GetButtonUp(RewiredConsts.Action.UISubmit) && SelectionGroup.HoveredItem != null)
      {
        SelectionGroup.SetSelectedItem(SelectionGroup.HoveredItem);
      }
      
      // Up steps one index forward, and crossing a row boundary becomes a page change. With 4 per
      // row and 12 per page, Up from 3 targets 4 (row 1), so the page advances and the target
      // becomes min(Count-1, 4+12-4) = 12. On the last page, the hover stays on the current cell.
      if (wasMoveUp)
      {
        {
          var newIndex = Mathf.Min(Items.Count - 1, currentItem + 1);
          var currentRowIndex = Mathf.FloorToInt((float)currentItem / ItemsPerRow);
          var newRowIndex = Mathf.FloorToInt((float)newIndex / ItemsPerRow);
          if (currentRowIndex != newRowIndex)
          {
            if (_currentPage < _numberOfPages - 1)
            {
              _currentPage++;
              newIndex = Mathf.Min(Items.Count - 1, newIndex + ItemsPerPage - ItemsPerRow);
            }
            else
            {
              newIndex = currentItem;
            }
          }
          SelectionGroup.SetHoveredItem(Items[newIndex]);
        }
        return;
      }
      if (wasMoveDown)
      {
        // Down mirrors Up. With the same sizes, Down from 12 targets 11, which crosses a row, so
        // the page goes back and the target becomes max(0, 11-12+4) = 3. On page 0, the hover
        // stays on the current cell.
        var newIndex = Mathf.Max(0, currentItem - 1);
        var currentRowIndex = Mathf.FloorToInt((float)currentItem / ItemsPerRow);
        var newRowIndex = Mathf.FloorToInt((float)newIndex / ItemsPerRow);
        if (currentRowIndex != newRowIndex)
        {
          if (_currentPage > 0)
          {
            _currentPage--;
            newIndex = Mathf.Max(0, newIndex - ItemsPerPage + ItemsPerRow);
          }
          else
          {
            newIndex = currentItem;
          }
        }
        SelectionGroup.SetHoveredItem(Items[newIndex]);
        return;
      }
      if (wasMoveRight)
      {
        // Right moves one row ahead, only to an existing index before the current page's end. On
        // page 0 with 4 per row and 12 per page, 9 would reach 13, which is not below 12, so
        // nothing happens.
        var currentPageEnd = (ItemsPerPage * _currentPage) + ItemsPerPage;
          var newIndex = currentItem + ItemsPerRow;

          var currentRowIndex = Mathf.FloorToInt((float)newIndex / ItemsPerRow);
          var newRowIndex = Mathf.FloorToInt((float)currentPageEnd / ItemsPerRow);

          if (currentRowIndex <= newRowIndex && newIndex < currentPageEnd)
          {
            if (newIndex < Items.Count)
            {
              SelectionGroup.SetHoveredItem(Items[newIndex]);
            }
          }
      }
      else if (wasMoveLeft)
      {
        // Left moves one row back, only to an index at or after the page start. On page 1, 13
        // would reach 9, which is below 12, so nothing happens.
        var currentPageStart = (ItemsPerPage * _currentPage);
        {
          var newIndex = currentItem - ItemsPerRow;

          var currentRowIndex = Mathf.FloorToInt((float)newIndex / ItemsPerRow);
          var newRowIndex = Mathf.FloorToInt((float)currentPageStart / ItemsPerRow);

          if (currentRowIndex >= newRowIndex && newIndex >= currentPageStart)
          {
            SelectionGroup.SetHoveredItem(Items[newIndex]);
          }
        }
      }
    }
    
    public bool GetItemDisplay(PickupItemData item, out ItemDisplay itemDisplay)
    {
      // With grouping, the first cell whose item IsSimilarTo the data matches; with
      // DisableGrouping, only the identical reference matches.
      var match = Items.FirstOrDefault(i => DisableGrouping ? i.Item == item : i.Item.IsSimilarTo(item));
      if (match != null)
      {
        itemDisplay = match;
        return true;
      }
      itemDisplay = null;
      return false;
    }

    public void RemoveItem(PickupItemData item)
    {
      if (GetItemDisplay(item, out var itemDisplay))
      {
        // A grouped cell loses one count and that data object, and it is destroyed only when its
        // count is 1 or less.
        if (itemDisplay.Count > 1)
        {
          itemDisplay.Count--;
          ItemDetails[itemDisplay].Remove(item);
        }
        else
        {
          Items.Remove(itemDisplay);
          ItemDetails.Remove(itemDisplay);
          Destroy(itemDisplay.gameObject);  
        }
      }
    }

    public ItemDisplay AddItem(PickupItemData item)
    {
      // Similar data joins the existing cell and raises its count, and that shared cell is
      // returned instead of a new one.
      if (GetItemDisplay(item, out var existingItem))
      {
        existingItem.Count++;
        ItemDetails[existingItem].Add(item);
        return existingItem;
      }
      var itemImage = Instantiate(ItemPrefab, ItemListParent);
      // ShowMouseTooltip switches from this deck's own tooltip to the global mouse tooltip.
      var tooltip = ShowMouseTooltip ? Runtime.Instance.MouseToolTip : ToolTip;
      itemImage.Init(SelectionGroup, item, tooltip, 1, Filter, GreyOutLockedItems);
      Items.Add(itemImage);
      ItemDetails.Add(itemImage, new List<PickupItemData>{item});
      return itemImage;
    }

    public void RemoveAllItems()
    {
      // Leaves Items and ItemDetails empty but not null, so later AddItem calls still work.
      Items.Clear();
      ItemListParent.DestroyAllChildren();
      ItemDetails.Clear();
    }

    public List<PickupItemData> GetAllItems()
    {
      var allItems = new List<PickupItemData>();
      // Flattens the groups, so each added data object appears once in the result.
      foreach (var kvp in ItemDetails)
      {
        foreach (var item in kvp.Value)
        {
          allItems.Add(item);
        }
      }
      return allItems;
    }
    
    public void RefreshItems(List<PickupItemData> items)
    {
      // Does nothing before initialisation. Page visibility for the rebuilt cells is applied by
      // the next Update's ShowPage call.
      if (_isInitialized)
      {
        RemoveAllItems();
        foreach (var item in items)
        {
          AddItem(item);
        }
      }
    }

    public PickupItemData GetFirstItem(ItemDisplay display)
    {
      // Returns the first data object added for the cell, or null when the cell is not part of
      // this deck.
      if (ItemDetails.TryGetValue(display, out var items))
      {
        return items.First();
      }

      return null;
    }
  }
}
