/*
 * Displays one sticker in the sticker book, with its own copy of the image material so the outline
 * width, outline colour and hidden-effect blend of one sticker do not change the others. The
 * outline switches to the selected colour when the sticker is selected in its list or holds UI
 * selection. Hover and selection scale it up by 10% with DOTween. Clicks and UI selection report
 * back to the parent StickerList.
 */
using DG.Tweening;

using Platforms;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
  public class StickerItem : SelectableUIElement, IPointerClickHandler
  {
    public Image Image;

    /// <summary>
    /// Property IDs are looked up once and shared by all instances.
    /// </summary>
    private static readonly int OutlineWidth = Shader.PropertyToID("_OutlineWidth");
    private static readonly int OutlineColor = Shader.PropertyToID("_OutlineColor");
    private static readonly int HitEffectBlend = Shader.PropertyToID("_HitEffectBlend");

    public Color SelectedOutlineColor;
    public Color NormalOutlineColor;

    internal StickerList ParentList;
    
    internal Sticker Sticker;

    private float _hoverScale;

    private bool _isHidden;

    public void Init(StickerList parentList, Sticker sticker, float scale, float outlineWidth)
    {
      Sticker                        = sticker;
      ParentList                     = parentList;
      Image.sprite                   = sticker.Sprite;
      Image.SetNativeSize();
      // Copies the material so the per-sticker SetFloat and SetColor calls below stay local to
      // this item.
      Image.material = new Material(Image.material);
      // Width scales with pixels per unit and inversely with display scale: outlineWidth 1, 100
      // pixels per unit and scale 1 give 100/3700, about 0.027.
      Image.material.SetFloat(OutlineWidth, outlineWidth*(sticker.Sprite.pixelsPerUnit/3700f/scale));
      _hoverScale    = scale;

      _isHidden = Sticker.IsHidden();
      
      // Stickers whose related object has never been encountered get the full hit-effect blend
      // (1); others get 0.
      Image.material.SetFloat(HitEffectBlend, _isHidden?1:0);
    }

    protected override void Update()
    {
      base.Update();

      // With keyboard or gamepad control, whichever item's sticker the list marks as selected
      // takes UI selection every frame, so focus follows the list.
      if (Runtime.CurrentControlScheme != EControlScheme.Mouse)
      {
        if (Sticker.IsSelected)
        {
          Select();
        }
      }

      if (Sticker != null)
      {
        // Either source of selection gives the selected colour.
        Image.material.SetColor(OutlineColor,Sticker.IsSelected || IsSelected()? SelectedOutlineColor:NormalOutlineColor);
      }
    }

    public override void OnSelect(BaseEventData eventData)
    {
      base.OnSelect(eventData);
      // Grows to 1.1 times the hover scale in 0.1 s; deselect shrinks back over 0.2 s. Z stays at
      // 1.
      transform.DOScale(new Vector3(_hoverScale*1.1f,_hoverScale*1.1f,1),0.1f);

      // Navigating onto a sticker also selects it in the list.
      ParentList.SelectSticker(Sticker);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
      base.OnDeselect(eventData);
      transform.DOScale(new Vector3(_hoverScale,_hoverScale,1),0.2f);
    }

    protected override void Awake()
    {
      base.Awake();
      // Awake runs inside Instantiate, before Init, so _hoverScale still holds its default 0 here;
      // StickerList.ShowPage sets the real scale after Init.
      transform.localScale = new Vector3(_hoverScale,_hoverScale,_hoverScale);
    }
    
    public override void OnPointerEnter(PointerEventData eventData)
    {
      base.OnPointerEnter(eventData);
      transform.DOScale(new Vector3(_hoverScale*1.1f,_hoverScale*1.1f,1),0.1f);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
      base.OnPointerExit(eventData);
      transform.DOScale(new Vector3(_hoverScale,_hoverScale,1),0.2f);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      ParentList.SelectSticker(Sticker);
    }
  }
}
