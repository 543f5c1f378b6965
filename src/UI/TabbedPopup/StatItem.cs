/*
 * Shows a label and a value as a pair of text fields, both set by Init.
 */
using UnityEngine;
using TMPro;

namespace UI.TabbedPopup
{
    public class StatItem : MonoBehaviour
    {
        public TextMeshProUGUI Label;
        public TextMeshProUGUI Value;

        public void Init(string label, string value)
        {
            Label.text = label;
            Value.text = value;
        }
    }
}
