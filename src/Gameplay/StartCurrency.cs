/*
 * Serializable pair of a currency setting and the amount to start with.
 */
using System;
using Gameplay.Currencies;

namespace Gameplay
{
    [Serializable]
    public struct StartCurrency
    {
        public CurrencySetting Currency;
        public int Amount;
    }
}
