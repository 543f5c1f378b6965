/*
 * Adjusts a damage value by an amount computed from the combatant and base values. It adds the
 * amount, or multiplies by it when Multiply is set, so damage 8 with amount 1.5 gives 9.5, or 12.
 */
using System;
using System.Collections.Generic;
using Gameplay.Combatants;
using Gameplay.Values;

namespace Gameplay.Abilities.ItemEffects
{
    [Serializable]
    public class IncreaseDamage : Modification
    {
        public CalculatedValue Amount = new Number();
        public bool Multiply;

        public double CalculateDamage(double damage, CombatantData combatant, List<BaseValue> baseValues)
        {
            var amount = Amount.GetValue(combatant, baseValues);
            
            if (Multiply == false)
                return damage + amount;

            return damage * amount;
        }
    }
}
