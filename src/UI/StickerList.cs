/*
 * Lays a list of stickers out over pages and shows one page at a time. FillStickerBook places
 * stickers page by page through TryToFillPage and TryToPlaceSticker, which try each page's
 * candidate positions centre-first and skip those where the square would overlap an earlier
 * sticker. ShowPage then instantiates a StickerItem for each sticker on the chosen page. Selection
 * is shared state: SelectedSticker plus each Sticker's IsSelected flag, which the StickerItems
 * read and set through SelectSticker.
 */
using System.Collections.Generic;
using System.Linq;

using Platforms;

using TMPro;

using UnityEngine;

using Utils;

namespace UI
{
  public class StickerList : MonoBehaviour
  {
    public float Scale = 1;
    public float Spacing = 1;
    public float OutlineWidth = 1;
    
    public RectTransform ItemParent;
    
    public StickerItem StickerPrefab;
    
    public TextMeshProUGUI PageLabel;

    public ExposedButton NextPageButton;
    public ExposedButton PreviousPageButton;

    private int _currentPageIndex;

    private Dictionary<int, StickerPage> _pages;

    private List<Sticker> _allStickers;

    private bool _hasBeenInitialized;

    private int _seed;

    internal Sticker SelectedSticker;

    public void Init(List<Sticker> stickers, int seed = 0)
    {
      // Keeps Update from paging while the book is rebuilt.
      _hasBeenInitialized = false;
      _pages = new Dictionary<int, StickerPage>();
      // The copy shrinks as stickers are placed, leaving the caller's list untouched.
      _allStickers = stickers.ToList();
      _seed = seed;

      FillStickerBook();

      // FillStickerBook leaves the index at 0, so Init always opens the first page.
      ShowPage(_currentPageIndex);
      
      _hasBeenInitialized = true;

    }

    public void Update()
    {
      if (!_hasBeenInitialized)
      {
        return;
      }

      // Page buttons are ignored while item details are open.
      if (Runtime.Instance.ItemDetails.IsShown())
      {
        return;
      }
      
      // The next button is hidden on the last page; the Min and Max below clamp the index as well.
      NextPageButton.gameObject.SetActive(_currentPageIndex < _pages.Count - 1);
      if (NextPageButton.Clicked())
      {
        _currentPageIndex++;
        _currentPageIndex = Mathf.Min(_currentPageIndex, _pages.Count - 1);
        ShowPage(_currentPageIndex);
      }

      PreviousPageButton.gameObject.SetActive(_currentPageIndex > 0);
      if (PreviousPageButton.Clicked())
      {
        _currentPageIndex--;
        _currentPageIndex = Mathf.Max(_currentPageIndex, 0);
        ShowPage(_currentPageIndex);
      }

      // E.g. index 0 with 3 pages shows "1/3".
      PageLabel.text = $"{(_currentPageIndex + 1)}/{_pages.Count}";
    }

    private void ShowPage(int currentPageIndex)
    {
      ItemParent.DestroyAllChildren();
      
      var page = _pages[currentPageIndex];

      SelectedSticker = null;
      foreach (var sticker in page.Stickers)
      {
        // Flags are cleared first so only the sticker chosen by SelectSticker below ends up
        // selected.
        sticker.IsSelected = false;
        
        var instance = Instantiate(StickerPrefab, ItemParent);
        instance.Init(this,sticker,Scale,OutlineWidth);
        instance.transform.localScale    = Vector3.one*Scale;

        // PlacementRect.position is the rect's minimum corner, so half the size is added to centre
        // the item: a rect at (-50,-50) of size 100 puts it at (0,0).
        instance.transform.localPosition = sticker.PlacementRect.position + sticker.PlacementRect.size/2;
        instance.transform.localRotation = Quaternion.Euler(0, 0, sticker.Rotation);
      }

      // Selects the page's first sticker, or none on an empty page.
      SelectSticker(page.Stickers.FirstOrDefault());
    }

    /// <summary>
    /// A page is filled again while a pass still places stickers on it; the index advances only
    /// after a pass places nothing. The loop ends when no unplaced sticker is left.
    /// </summary>
    private void FillStickerBook()
    {
      _currentPageIndex = 0;
      var stillHasStickers = true;
      while (stillHasStickers)
      {
        var placedFromPreviousPages = TryToFillPage(_currentPageIndex);

        stillHasStickers = _allStickers.Any(s => !s.HasBeenPlaced);

        if (stillHasStickers && !placedFromPreviousPages)
        {
          _currentPageIndex++;
        }
      }

      _currentPageIndex = 0;
    }

    private bool TryToFillPage(int currentPageIndex)
    {
      if (!_pages.ContainsKey(currentPageIndex))
      {
        // The seed is offset by the page index, so each page gets its own jitter and rotations,
        // and the same seed gives the same book.
        _pages.Add(currentPageIndex, new StickerPage(ItemParent.rect,_seed+currentPageIndex));
      }

      var page = _pages[currentPageIndex];

      var hasToRecalculate = false;
      var placedStickers = new List<Sticker>();

      // Reseeds Unity's shared random state on every pass, so the rotations drawn depend only on
      // the page seed and sticker order.
      Random.InitState(page.RandomSeed);
      foreach (var sticker in _allStickers)
      {
        if (TryToPlaceSticker(sticker, page))
        {
          placedStickers.Add(sticker);
          hasToRecalculate = true;
        }
      }

      // Removal happens after the loop because the list cannot change while it is being
      // enumerated.
      foreach (var placedSticker in placedStickers)
      {
        _allStickers.Remove(placedSticker);
      }
      placedStickers.Clear();

      return hasToRecalculate;
    }

    private bool TryToPlaceSticker(Sticker sticker, StickerPage page)
    {
      // A sticker without a sprite counts as placed, so it leaves the list, but it is never added
      // to a page.
      if (sticker.Sprite == null)
      {
        return true;
      }
      
      // Size in units: 100 pixels per unit gives a factor of 1, so a 200×150 px sprite with Scale
      // 1 and Spacing 1 gives 201 and 151, and a 201-unit square.
      var pixelSizeToUnits = 100f/sticker.Sprite.pixelsPerUnit;
      var spriteWidth      = sticker.Sprite.rect.width  * Scale*pixelSizeToUnits+Spacing;
      var spriteHeight     = sticker.Sprite.rect.height * Scale*pixelSizeToUnits+Spacing;
      
      var stickerSize = Mathf.Max(spriteHeight,spriteWidth);

      // The last remaining sticker, on an empty page, is centred on it with a random rotation of
      // -20 to 19 degrees.
      if (_allStickers.Count <= 1 && page.Stickers.Count == 0)
      {
        sticker.HasBeenPlaced = true;
        sticker.Rotation      = Random.Range(-20, 20);
        sticker.PlacementRect = new Rect(new Vector2(-stickerSize/2,-stickerSize/2), new Vector2(stickerSize, stickerSize));
        
        page.Stickers.Add(sticker);
            
        return true;
      }

      if (page.Rect.width > stickerSize && page.Rect.height > stickerSize)
      {
        // Positions come centre-first from StickerPage, so stickers gather around the middle.
        foreach (var position in page.StickerPositions)
        {
          // Skips positions where the square would pass the right or top edge of the page.
          if (position.x > page.Rect.width - stickerSize || position.y > page.Rect.height - stickerSize)
          {
            continue;
          }

          var rect = new Rect(page.Rect.position + position, new Vector2(stickerSize, stickerSize));

          if (!IsOverlappingOtherStickers(rect, page))
          {
            sticker.HasBeenPlaced = true;
            sticker.Rotation      = Random.Range(-20, 20);
            sticker.PlacementRect = rect;
            page.Stickers.Add(sticker);
            
            return true;
          }
        }
      }
      else if (page.Stickers.Count == 0)
      {
        // A sticker too big for the page is placed centred only on an empty page; otherwise it
        // waits for a later page.
        sticker.HasBeenPlaced = true;
        sticker.Rotation      = Random.Range(-20, 20);
        sticker.PlacementRect = new Rect(new Vector2(-stickerSize/2,-stickerSize/2), new Vector2(stickerSize, stickerSize));
        
        page.Stickers.Add(sticker);
            
        return true;
      }

      // False keeps the sticker in the list for another pass or page.
      return false;
    }
    
    private bool IsOverlappingOtherStickers(Rect rect, StickerPage page)
    {
      var overlap = false;
      foreach (var otherSticker in page.Stickers)
      {
        if (otherSticker.PlacementRect.Overlaps(rect))
        {
          overlap = true;
          break;
        }
      }

      return overlap;
    }

    public List<Sticker> GetCurrentStickers()
    {
      // Returns the page's own list, not a copy.
      return _pages[_currentPageIndex].Stickers;
    }

    /// <summary>
    /// Leaves exactly one sticker on the current page flagged as selected, or none when null is
    /// passed.
    /// </summary>
    public void SelectSticker(Sticker sticker)
    {
      SelectedSticker = sticker;
      foreach (var pageSticker in _pages[_currentPageIndex].Stickers)
      {
        pageSticker.IsSelected = (pageSticker == SelectedSticker);
      }
    }
  }
}
