/*
 * Shows one status effect's icon and amount, refreshing the amount every frame and showing a
 * tooltip with name and description on hover. It also raises pop-up icons through the dungeon's
 * number display: one a frame after Init and one whenever the effect's UpdateDisplay flag is set.
 */
using Gameplay;
using Gameplay.Abilities.StatusEffects;

using Platforms;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Utils;

namespace UI
{
  public class StatusEffectDisplay : MonoBehaviour, IPointerEnterHandler,IPointerExitHandler
  {
    public Image          Icon;
    public TextMeshProUGUI AmountLabel;

    public StatusEffectData Effect;

    /// <summary>
    /// One-shot flag: set by Init, cleared once the initial pop-up has been shown.
    /// </summary>
    private bool _wasInit;
    /// <summary>
    /// Makes the first Update after Init skip both pop-ups, so they appear no sooner than the
    /// second Update.
    /// </summary>
    private bool _firstFrame;
    
    public void Init(StatusEffectData effect)
    {
      Effect = effect;
      
      Icon.sprite            = effect.GetIcon();
      Icon.color             = Effect.GetIconColor();
      if (effect.Item != null)
      {
        // Only effects linked to an item keep their icon's aspect ratio.
        Icon.preserveAspect = true;
      }
      AmountLabel.text = Effect.Amount.ToCompactNumberString();

      _wasInit    = true;
      _firstFrame = true;
    }

    public void Update()
    {
      AmountLabel.text = Effect.Amount.ToCompactNumberString();

      if (!_firstFrame)
      {
        // UpdateDisplay is a request flag; resetting it here turns each request into exactly one
        // pop-up.
        if (Effect.UpdateDisplay)
        {
          Game.Instance.Dungeon.NumberDisplay.Show(transform.position, Effect.GetIcon(), Effect.GetIconColor(), Icon.rectTransform.rect.width, Icon.rectTransform.rect.height, 0.5f);
          Effect.UpdateDisplay = false;
        }

        if (_wasInit)
        {
          Game.Instance.Dungeon.NumberDisplay.Show(transform.position, Effect.GetIcon(), Effect.GetIconColor(), Icon.rectTransform.rect.width, Icon.rectTransform.rect.height, 0.5f, true);
          _wasInit = false;
        }
      }

      _firstFrame = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
      // The count suffix is added only for amounts above 1, e.g. amount 3 gives "Name x3", amount
      // 1 gives just "Name".
      Runtime.Instance.MouseToolTip.Show(Effect.GetName()+(Effect.Amount > 1? " x"+Effect.Amount.ToCompactNumberString():""), Effect.GetDescription());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      Runtime.Instance.MouseToolTip.Hide();
    }
  }
}
