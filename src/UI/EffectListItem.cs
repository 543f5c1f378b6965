/*
 * Fills one row of an effect list with an icon, a title, an amount and a description.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class EffectListItem : MonoBehaviour
    {
        public Image Icon;
        public TextMeshProUGUI NameLabel;
        public TextMeshProUGUI AmountLabel;
        public TextMeshProUGUI DescriptionLabel;


        public void Init(Sprite icon, string title, string amount, string description, Color iconColor = default, bool preserveAspectRatio = false)
        {
            Icon.preserveAspect = preserveAspectRatio;
            Icon.sprite = icon;
            // The default iconColor is transparent black, so callers must pass a color for the
            // icon to be visible.
            Icon.color = iconColor;
            // A null icon hides the icon object, and a null or empty amount hides the amount
            // label.
            Icon.gameObject.SetActive(icon != null);
            AmountLabel.gameObject.SetActive(!string.IsNullOrEmpty(amount));
            NameLabel.text = title;
            AmountLabel.text = amount;
            DescriptionLabel.text = description;
        }
    }
}
