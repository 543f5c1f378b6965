/*
 * Spawns pooled floating combat numbers, currency amounts and sprites under the parent set by
 * Init, which must run first. Show maps a number type to a colour and a starting scale.
 * ShowCurrency chooses a colour from the sign of the amount. The sprite overload passes size,
 * duration and scaling on to CombatSprite.
 */
using Gameplay.Currencies;
using Lean.Pool;
using UnityEngine;

namespace UI
{
    public class CombatNumberDisplay : MonoBehaviour
    {
        public CombatNumber NumberPrefab;
        public CombatSprite SpritePrefab;
        public Color DamageColor;
        public Color CritDamageColor;
        public Color HealingColor;
        public Color BlockColor;
        public Color CriticalHealingColor;

        Transform _parent;

        public void Init(Transform parent)
        {
            _parent = parent;
        }

        public void Show(Vector2 position, double number, ENumberType type)
        {
            CombatNumber combatNumber = LeanPool.Spawn(NumberPrefab, position, Quaternion.identity, _parent);
            Color color = Color.white;
            // Non-critical types start at zero scale and critical types start at full scale. Any
            // type the switch does not list stays white and zero-scaled. The same value is also
            // passed to CombatNumber.Init.
            float scale = 0f;
            switch (type)
            {
                case ENumberType.None:
                    color = Color.white;
                    break;
                case ENumberType.Damage:
                    color = DamageColor;
                    break;
                case ENumberType.Healing:
                    color = HealingColor;
                    break;
                case ENumberType.Block:
                    color = BlockColor;
                    break;
                case ENumberType.CriticalDamage:
                    scale = 1f;
                    color = CritDamageColor;
                    break;
                case ENumberType.CriticalHealing:
                    scale = 1f;
                    color = CriticalHealingColor;
                    break;
            }

            combatNumber.transform.localScale = new Vector3(scale, scale, scale);
            combatNumber.Init(number, color, scale, false);
        }

        public void ShowCurrency(Vector2 position, CurrencySetting currency, double amount)
        {
            CombatNumber combatNumber = LeanPool.Spawn(NumberPrefab, position, Quaternion.identity, _parent);
            Color color = currency.TextColor;
            // Any amount below zero, such as -5, uses the currency's negative text colour instead
            // of its normal one.
            if (amount < 0)
            {
                color = currency.NegativeTextColor;
            }

            combatNumber.Init(amount, color, currency.Icon, 0f, true);
        }

        public void Show(Vector2 position, Sprite sprite, Color color, float width, float height, float duration, bool scaleDown = false)
        {
            CombatSprite combatSprite = LeanPool.Spawn(SpritePrefab, position, Quaternion.identity, _parent);
            combatSprite.Init(sprite, width, height, duration, scaleDown);
            // The tint is applied after Init, and Init itself sets no colour.
            combatSprite.Sprite.color = color;
        }
    }
}
