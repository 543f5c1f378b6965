/*
 * Shows one statistic as a label and value, either from a statistic type with a number formatted
 * by a caller-supplied formatter or the compact default, or from two ready-made strings.
 */
using Gameplay.Statistics;

using TMPro;

using UnityEngine;

using Utils;

namespace UI
{
  public class StatisticItem : MonoBehaviour
  {
    public TextMeshProUGUI Label;
    public TextMeshProUGUI Value;

    /// <summary>
    /// A non-null formatter replaces the compact formatting entirely; the label always comes from
    /// the localized statistic name.
    /// </summary>
    public void Init(EStatisticType statistic, double value, System.Func<double, string> formatter = null)
    {
      Label.text = statistic.ToLocalizedString();
      if (formatter != null)
      {
        Value.text = formatter(value);
        return;
      }
      Value.text = value.ToCompactNumberString();
    }

    public void Init(string statName, string value)
    {
      Label.text = statName;
      Value.text = value;
    }
  }
}
