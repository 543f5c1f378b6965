/*
 * Adjusts a block value by an amount computed from the combatant and base values. It adds the
 * amount, or multiplies by it when Multiply is set, so block 10 with amount 2 gives 12, or 20.
 */
using System;
using System.Collections.Generic;
using Gameplay.Combatants;
using Gameplay.Values;

namespace Gameplay.Abilities.ItemEffects
{
    [Serializable]
    public class IncreaseBlock : Modification
    {
        public CalculatedValue Amount = new Number();
        public bool Multiply;

        public double CalculateBlock(double block, CombatantData combatant, List<BaseValue> baseValues)
        {
            var amount = Amount.GetValue(combatant, baseValues);
            
            if (Multiply == false)
                return block + amount;

            return block * amount;
        }
    }
}
