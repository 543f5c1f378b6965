/*
 * Adjusts a use count, kept as a double, by an amount computed from the combatant and base values.
 * It adds the amount, or multiplies by it when Multiply is set, so use count 3 with amount 2 gives
 * 5, or 6.
 */
using System;
using System.Collections.Generic;
using Gameplay.Combatants;
using Gameplay.Values;

namespace Gameplay.Abilities.ItemEffects
{
    [Serializable]
    public class IncreaseUseCount : Modification
    {
        public CalculatedValue Amount = new Number();
        public bool Multiply;

        public double CalculateUseCount(double useCount, CombatantData combatant, List<BaseValue> baseValues)
        {
            var amount = Amount.GetValue(combatant, baseValues);
            
            if (Multiply == false)
                return useCount + amount;

            return useCount * amount;
        }
    }
}
