/*
 * Shows a combatant's strength rounded up, hiding itself when the strength is zero, and shows the
 * configured Strength stat's name and description as a tooltip on hover.
 */
using System;
using System.Linq;

using Gameplay.Combatants;
using Gameplay.Stats;

using Platforms;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;

using Utils;

namespace UI
{
  public class StrengthDisplay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
  {
    public TextMeshProUGUI StrengthLabel;

    private CombatantData _data;
    
    public void Init(CombatantData data)
    {
      _data = data;
      
      gameObject.SetActive(data.Strength != 0);
      // Rounds up, e.g. 2.1 shows as 3 and -2.5 as -2.
      StrengthLabel.text = Math.Ceiling(data.Strength).ToCompactNumberString();
    }

    /// <summary>
    /// Re-reads the combatant given to Init, which must have run first.
    /// </summary>
    public void UpdateUi()
    {
      gameObject.SetActive(_data.Strength != 0);
      StrengthLabel.text = Math.Ceiling(_data.Strength).ToCompactNumberString();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
      // First throws if the configuration has no Strength stat entry.
      var stat = Runtime.Configuration.Stats.First(s => s.Stat == EStatType.Strength);
      Runtime.Instance.MouseToolTip.Show(stat.Name.ToString(), stat.Description.ToString());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      Runtime.Instance.MouseToolTip.Hide();
    }
  }
}
