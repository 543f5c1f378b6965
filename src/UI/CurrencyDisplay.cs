/*
 * Shows one currency as an icon and a whole-number compact amount. When enabled, it also shows the
 * currency's name and description in the shared mouse tooltip while the pointer is over it. Init
 * must run first, because the pointer handlers test the currency and tooltip flag it stores.
 * _isHover records that this display opened the tooltip, so disabling the display while hovered
 * also closes the tooltip.
 */
using System;
using DG.Tweening;
using Platforms;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using ExtensionMethods = Utils.ExtensionMethods;

namespace UI
{
    public class CurrencyDisplay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Image Icon;
        public TextMeshProUGUI AmountLabel;

        private Gameplay.Currencies.CurrencySetting _currency;
        public void Init(Gameplay.Currencies.CurrencySetting currency, double value, bool hasTooltip = false)
        {
            _currency = currency;
            // Amounts are floored before formatting, so 12.9 shows as 12.
            value = Math.Floor(value);
            AmountLabel.text = value.ToCompactNumberString();
            
            Icon.sprite = currency.Icon;

            _hasToolTip = hasTooltip;
        }

        public System.Collections.IEnumerator UpdateValue(double newAmount)
        {
            newAmount = Math.Floor(newAmount);
            AmountLabel.text = newAmount.ToCompactNumberString();
            // Yields once so that callers can chain it with yield return.
            yield return true;
        }

        private bool _isHover; //Has to manually check mouse or else the disable triggers hiding the tooltip incorrectly
        private bool _hasToolTip;
        public void OnDisable()
        {
            if (_isHover)
            {
                Runtime.Instance.MouseToolTip.Hide();
            }

            _isHover = false;
        }


        public void OnPointerEnter(PointerEventData eventData)
        {
            // No tooltip appears before Init has set a currency, or when the tooltip flag is off.
            if (_currency && _hasToolTip)
            {
                Runtime.Instance.MouseToolTip.Show(_currency.Name.ToString(), _currency.Description.ToString());
                _isHover = true;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Hides the tooltip only if this display could have shown it, so exiting a display
            // without a tooltip leaves another display's tooltip alone.
            if (_currency && _hasToolTip)
            {
                Runtime.Instance.MouseToolTip.Hide();
            }

            _isHover = false;
        }
    }
}
