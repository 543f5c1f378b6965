/*
 * An icon with an optional counter that shows its title and description in the shared mouse
 * tooltip while the pointer is over it. Init must run first to set that text.
 */
using Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
  public class ItemPropertyDisplay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
  {
    public Image Icon;
    public TextMeshProUGUI CounterLabel;
    
    private string _title;
    private string _description;
    public void Init(Sprite sprite, string title, string description, bool showCounter = false, string counter = "")
    {
      Icon.sprite = sprite;
      _title = title;
      _description = description;
      // The counter text is assigned even when the label is hidden.
      CounterLabel.gameObject.SetActive(showCounter);
      CounterLabel.text = counter;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
      Platforms.Runtime.Instance.MouseToolTip.Show(_title, _description, dynamicWidth: false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      Platforms.Runtime.Instance.MouseToolTip.Hide();
    }
  }
}
