/*
 * Shows one enemy intent as its icon next to its description text, set once by Init.
 */
using Gameplay.Enemies;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class EnemyIntentListItem : MonoBehaviour
    {
        public Image Icon;
        public TextMeshProUGUI Label;

        public void Init(EnemyIntent intent)
        {
            Icon.sprite = intent.Icon;
            Label.text = intent.Description;
        }
    }
}
