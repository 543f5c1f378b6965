/*
 * Asset holding a currency's translatable name and description, its icon, and two text colors,
 * TextColor and NegativeTextColor.
 */
using UnityEngine;
using Utils;

namespace Gameplay.Currencies
{
    public class CurrencySetting : ScriptableObjectGUID
    {
        public TranslationTerm Name;
        public TranslationTerm Description;
        public Sprite Icon;
        public Color TextColor;
        public Color NegativeTextColor;
    }
}
