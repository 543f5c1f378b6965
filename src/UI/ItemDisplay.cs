/*
 * One cell of an item grid: it shows an item's image and colour derived from its seed, a count
 * label, and hover and selected overlays. Init binds the cell to a shared ItemSelectionGroup and
 * an optional filter. Each Update reads hover and selection back from that group, fades the
 * overlays, and re-runs the filter to tint items that cannot be selected with DisabledColor.
 * Pointer events show or hide the tooltip and write hover and selection into the group, leaving
 * the group untouched for filtered-out items.
 */
using Gameplay;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Items;
using Gameplay.Items.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Color = UnityEngine.Color;
using Random = System.Random;

namespace UI
{
  public class ItemDisplay : MonoBehaviour, IPointerEnterHandler,  IPointerExitHandler, IPointerClickHandler
  {
    public Image Image;
    [HideInInspector]
    public PickupItemData Item;
    public TextMeshProUGUI AmountLabel;
    public int Count;
    public Image HoverImage;
    public Image SelectedImage;
    public Color DisabledColor;

    internal ToolTip Tooltip;
    private bool _isHovered;
    private bool _isSelected;
    private ItemSelectionGroup _selectionHandler;
    private System.Func<PickupItemData, bool> _filter;
    private bool _isSelectable;
    private Color _originalColor;

    public void Init(ItemSelectionGroup selectionHandler, PickupItemData item, ToolTip tooltip, int count = 1, System.Func<PickupItemData, bool> filter = null, bool greyOutLockedItems = false)
    {
      Item = item;
      Tooltip = tooltip;
      _filter = filter;
      // One Random seeded from the item is used for both colour and image, so a given seed always
      // produces the same look.
      var seed = new Random(item.Seed);
      _originalColor = item.Setting.GetColor(seed);
      Image.color = _originalColor;
      var newSprite = item.Setting.GetImage(seed);
      Image.sprite = newSprite;
      _selectionHandler = selectionHandler;
      // Zero-duration fades hide both overlays immediately when the cell is initialised or reused.
      HoverImage?.CrossFadeAlpha(0, 0, true);
      SelectedImage?.CrossFadeAlpha(0, 0, true);

      if (_filter != null)
      {
        _isSelectable = _filter(Item);
      }
      else
      {
        _isSelectable = true;
      }
      
      // A reused cell keeps its colour-effect component and only switches its item.
      var itemColorEffect = GetComponent<UpdateItemEffectColor>();
      if (itemColorEffect == null)
      {
        itemColorEffect = gameObject.AddComponent<UpdateItemEffectColor>();
        itemColorEffect.Init(Item, Image);
      }
      else
      {
        itemColorEffect.ChangeItem(Item);
      }
      
      Count = count;
      // A PerkCount above 1 overrides the count argument.
      if (Item.PerkCount > 1)
      {
        Count = item.PerkCount;
      }
      UpdateCount();

      // Locked items are dimmed to 30% alpha only when the caller asks for it.
      if (item.Setting.IsLocked && greyOutLockedItems)
      {
        Image.CrossFadeAlpha(0.3f, 0, true);
      }
    }

    public void Update()
    {
      UpdateSelection();
      UpdateCount();

      if (HoverImage != null)
      {
        HoverImage.CrossFadeAlpha(_isHovered ? 1 : 0, 0.05f, true);  
      }
      if (SelectedImage != null)
      {
        // The selected overlay appears only when the item is also selectable.
        SelectedImage.CrossFadeAlpha(_isSelected && _isSelectable ? 1 : 0, 0.05f, true);  
      }

      if (_filter != null)
      {
        // Re-evaluated every frame, so selectability follows game state without calling Init
        // again.
        _isSelectable = _filter(Item);
      }
      else
      {
        _isSelectable = true;
      }

      if (_isSelectable)
      {
        Image.color = _originalColor;
      }
      else
      {
        Image.color = DisabledColor;
      }
    }
    
    private void UpdateSelection()
    {
      if (_selectionHandler == null)
      {
        return;
      }
      _isSelected = _selectionHandler.IsItemSelected(this);
      _isHovered = _selectionHandler.IsItemHovered(this);
    }

    private void UpdateCount()
    {
      if (Item != null)
      {
        // A count of 1 or less shows an empty label; larger counts use compact formatting.
        AmountLabel.text = Count > 1 ? Count.ToCompactNumberString() : "";
      }
    }

    public void OnDisable()
    {
      // Disabling a hovered cell hides its tooltip and resets the overlays, so a reactivated cell
      // starts unhighlighted.
      if (_isHovered)
      {
        Tooltip?.Hide();
        _isHovered = false;
      }
      
      if (HoverImage != null)
      {
        HoverImage.CrossFadeAlpha(0, 0, true);
      }
      if (SelectedImage != null)
      {
        SelectedImage.CrossFadeAlpha(0, 0, true);
      }
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
      if (Item != null)
      {
        _isHovered = true;
        Tooltip?.Show(Item, Count);
        if (_selectionHandler != null && _isSelectable)
        {
          _selectionHandler.SetHoveredItem(this);
        }
      }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      Tooltip?.Hide();
      _isHovered = false;
      if (_selectionHandler != null && _isSelectable)
      {
        _selectionHandler.SetHoveredItem(null);
      }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      if (_selectionHandler != null && _isSelectable)
      {
        // Clicking an already selected cell clears the selection; otherwise it selects this cell.
        _selectionHandler.SetSelectedItem(_isSelected ? null : this);
      }
    }
  }
}
