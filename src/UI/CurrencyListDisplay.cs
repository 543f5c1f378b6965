/*
 * Builds one CurrencyDisplay per entry in the game's currency data and routes later amount updates
 * to the matching display. Init destroys all existing children and rebuilds the lookup from
 * scratch. UpdateValue does nothing until Init has created the lookup.
 */
using System.Collections;
using System.Collections.Generic;
using Gameplay;
using Gameplay.Currencies;
using UnityEngine;
using Utils;

namespace UI
{
    public class CurrencyListDisplay : MonoBehaviour
    {
        public CurrencyDisplay Prefab;

        private Dictionary<CurrencySetting, CurrencyDisplay> CurrencyDisplays;

        public void Init()
        {
            transform.DestroyAllChildren();
            CurrencyDisplays = new Dictionary<CurrencySetting, CurrencyDisplay>();
            foreach (var currency in Game.Instance.Data.Currencies)
            {
                var display = Instantiate(Prefab, transform);
                // Each display starts at the amount held in the data and has its tooltip enabled.
                display.Init(currency.Key, currency.Value, hasTooltip: true);
                CurrencyDisplays.Add(currency.Key, display);
            }
        }

        public IEnumerator UpdateValue(CurrencySetting currency, double newAmount)
        {
            if (CurrencyDisplays != null)
            {
                // A currency that was not in the data when Init ran throws KeyNotFoundException
                // here.
                yield return CurrencyDisplays[currency].UpdateValue(newAmount);   
            }
        }
    }
}
