/*
 * Displays one enemy intent's icon and value. While the pointer is over it, the icon shows the
 * enemy name and the intent description in the shared mouse tooltip.
 */
using Gameplay.Enemies;
using Platforms;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class EnemyIntentIcon : MonoBehaviour, IPointerEnterHandler , IPointerExitHandler
    {
        public  Image Image;
        public TextMeshProUGUI Amount;

        private string _intentToolTip;
        private string _enemyName;
        
        /// <summary>
        /// Name and description are read once here, so later changes to the intent are not
        /// reflected.
        /// </summary>
        public void Init(EnemyIntent intent)
        {
            _enemyName = intent.Name;
            Image.sprite = intent.Icon;
            Amount.text = intent.Value;
            
            _intentToolTip = intent.Description;
        }
        
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            Runtime.Instance.MouseToolTip.Show(_enemyName, _intentToolTip);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // The tooltip is hidden only on pointer exit. Unlike CurrencyDisplay, disabling the
            // icon while it is hovered does not hide it.
            Runtime.Instance.MouseToolTip.Hide();
        }
    }
}
